/*
 * Holds the settings for delivering jobs to printers over IPP, raw socket and LPR: connection,
 * monitoring and read/write timeouts, linger times, LPR buffer size, IPP version and certificate
 * handling, plus a few job-output settings. Each writable property has a default, or the type's
 * default value, so an instance needs only the values that differ. Value equality covers just the
 * connection timeouts, linger timeouts and LPR buffer size. Two instances that differ only
 * elsewhere therefore compare equal and hash alike.
 */
using System;
using Spooler.Domain;

namespace Spooler.Options
{
    public sealed class JobDeliveryOptions : IEquatable<JobDeliveryOptions>
    {
        public TimeSpan IppPrinterConnectionTimeout { get; set; } = TimeSpan.FromMinutes(15);
        public bool IppPrintMonitoringEnabled { get; set; } = true;
        public TimeSpan IppPrintMonitoringInterval { get; set; } = TimeSpan.FromSeconds(5);
        public TimeSpan IppPrintShortMonitoringInterval { get; set; } = TimeSpan.FromMilliseconds(500);
        public TimeSpan IppPrintMonitoringTimeout { get; set; } = TimeSpan.FromMinutes(5);
        public TimeSpan RawPrinterConnectionTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Timeout (in milliseconds > 0) to linger before socket is closed (every data
        /// including '\x04' is sent at that time)
        /// </summary>
        public int RawPrinterConnectionLingerTimeout { get; set; }

        public TimeSpan LprPrinterConnectionTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Timeout (in milliseconds > 0) to linger before socket is closed (every data
        /// including '\x04' is sent at that time)
        /// </summary>
        public int LprPrinterConnectionLingerTimeout { get; set; }

        public int LprBufferSize { get; set; } = 65536;

        public string IppVersion { get; set; } = "1.1";

        public bool IgnoreIppsMfdCertificateErrors { get; set; } = true;

        public TimeSpan IppReadWriteTimeout { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Has neither a setter nor an initializer, and the class has no constructor, so it stays
        /// null in every instance.
        /// </summary>
        public string InternalLdapReplaceAtChar { get; }

        public bool RemovePjlDminfoForHp { get; set; }

        public string AsposeLicensePassword { get; set; }

        public string PrintedJobPath { get; set; }

        public bool SaveTickets { get; set; }

        public FinishingOptionsApplicationMode IppDeliveryFinishingOptionsApplicationMode { get; set; }

        /// <summary>
        /// Null gives false and the same reference gives true. Otherwise only the three connection
        /// timeouts, the two linger timeouts and LprBufferSize are compared. IppVersion, the
        /// monitoring settings and the remaining properties are ignored, which matches what
        /// GetHashCode mixes in.
        /// </summary>
        public bool Equals(JobDeliveryOptions other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return IppPrinterConnectionTimeout.Equals(other.IppPrinterConnectionTimeout) &&
                   RawPrinterConnectionTimeout.Equals(other.RawPrinterConnectionTimeout) &&
                   RawPrinterConnectionLingerTimeout.Equals(other.RawPrinterConnectionLingerTimeout) &&
                   LprPrinterConnectionTimeout.Equals(other.LprPrinterConnectionTimeout) &&
                   LprPrinterConnectionLingerTimeout.Equals(other.LprPrinterConnectionLingerTimeout) &&
                   LprBufferSize == other.LprBufferSize;
        }

        /// <summary>
        /// Requires an exact runtime type match before handing off to the typed overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((JobDeliveryOptions)obj);
        }

        public override int GetHashCode()
        {
            // Folds the same six members that Equals compares, using multiply-by-397 and XOR, so
            // equal instances hash alike. Multiplication binds tighter than XOR, so LprBufferSize
            // is XORed in last without being multiplied.
            return ((((((((IppPrinterConnectionTimeout.GetHashCode() * 397) ^ RawPrinterConnectionTimeout.GetHashCode()) * 397) ^ RawPrinterConnectionLingerTimeout.GetHashCode()) * 397) ^
                     LprPrinterConnectionTimeout.GetHashCode()) * 397) ^ LprPrinterConnectionLingerTimeout.GetHashCode()) * 397 ^ LprBufferSize;
        }
    }
}
