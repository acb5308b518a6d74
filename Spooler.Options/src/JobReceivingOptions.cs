/*
 * Holds the settings for receiving jobs over IPP and LPR: listening ports, the IPPS certificate,
 * parsing a user name out of the job title, LPR text encoding, wait timeouts and buffer sizes, job
 * language and resolution defaults, and processing concurrency. The two port properties store the
 * configured number but report a shifted one on macOS when it is below 1024, so readers and
 * equality see different values. Equality and hashing use the stored ports and most other
 * settings. They leave out JobProcessingConcurrency, RejectJobWhenAnalysisFails and PathToParser.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Spooler.Domain;

namespace Spooler.Options
{
    public sealed class JobReceivingOptions : IEquatable<JobReceivingOptions>
    {
        /// <summary>
        /// Raw configured IPP port. The IppPort setter stores a value unchanged, while the getter
        /// may add 5000 to it.
        /// </summary>
        private int ippPort = 631;
        public int IppPort
        {
            // With the default 631 this returns 5631 on macOS and 631 elsewhere.
            get => IncrementIfMacOs(ippPort);
            set => ippPort = value;
        }

        private int lprPort = 515;
        /// <summary>
        /// Backed by lprPort, so on macOS the default 515 reads back as 5515.
        /// </summary>
        public int SQLPRPrt
        {
            get => IncrementIfMacOs(lprPort);
            set => lprPort = value;
        }

        public bool IppReceivingEnabled { get; set; } = true;
        public bool LprReceivingEnabled { get; set; } = true;
        public bool UseIpps { get; set; } = true;
        public string CertificatePath { get; set; } = "certificate.pfx";
        public string CertificatePassword { get; set; } = "password";
        public string ParseUserFromTitle { get; set; }
        public string ParseUserFromTitleDelimiter { get; set; } = @"[.:_/\\]";
        public int ParseUserFromTitleIndex { get; set; } = 1;
        public bool ParseUserFromTitlePreserverTitle { get; set; }
        public bool RemoveDelimiterAfterParsedUsername { get; set; }
        /// <summary>
        /// Encoding.Default is whatever the running runtime defines as its default encoding, so
        /// this default can differ between runtimes.
        /// </summary>
        public Encoding LprEncoding { get; set; } = Encoding.Default;
        public TimeSpan WaitForDataTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public bool RemoveInvalidCharactersFromJobTitle { get; set; } = true;
        public int HeaderAnalysisBufferSize { get; set; } = 256000;
        public JobLanguage DefaultJobLanguage { get; set; } = JobLanguage.Pcl;
        public Resolution JobAnalysisResolution { get; set; } = Resolution.HIGH_RESOLUTION_RENDERING;
        public Resolution PreviewResolution { get; set; } = Resolution.HIGH_RESOLUTION_RENDERING;
        public int JobProcessingConcurrency { get; set; } = 25;
        public bool RejectJobWhenAnalysisFails { get; set; }
        public bool LprConfirmJobReceptionImmediatelyAfterStoring { get; set; } = true;
        public string PathToParser { get; set; }

        /// <summary>
        /// Compares the backing fields ippPort and lprPort rather than the properties, so the macOS
        /// shift never affects the result. Strings compare with ordinal ==, and the encodings go
        /// through static object.Equals, which treats two nulls as equal.
        /// </summary>
        public bool Equals(JobReceivingOptions other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return ippPort == other.ippPort && lprPort == other.lprPort && IppReceivingEnabled == other.IppReceivingEnabled &&
                LprReceivingEnabled == other.LprReceivingEnabled && UseIpps == other.UseIpps && CertificatePath == other.CertificatePath &&
                   CertificatePassword == other.CertificatePassword && ParseUserFromTitle == other.ParseUserFromTitle &&
                       ParseUserFromTitleDelimiter == other.ParseUserFromTitleDelimiter &&
                       ParseUserFromTitleIndex == other.ParseUserFromTitleIndex &&
                           ParseUserFromTitlePreserverTitle == other.ParseUserFromTitlePreserverTitle && Equals(LprEncoding, other.LprEncoding) &&
                               WaitForDataTimeout.Equals(other.WaitForDataTimeout) &&
                                   RemoveInvalidCharactersFromJobTitle == other.RemoveInvalidCharactersFromJobTitle &&
                                       HeaderAnalysisBufferSize == other.HeaderAnalysisBufferSize &&
                                           DefaultJobLanguage == other.DefaultJobLanguage &&
                                               JobAnalysisResolution == other.JobAnalysisResolution && PreviewResolution == other.PreviewResolution &&
                                                   LprConfirmJobReceptionImmediatelyAfterStoring ==
                                                       other.LprConfirmJobReceptionImmediatelyAfterStoring &&
                                                           RemoveDelimiterAfterParsedUsername == other.RemoveDelimiterAfterParsedUsername;
        }

        /// <summary>
        /// Shifts only ports below 1024, and only on macOS, where such a port gains 5000, so 80
        /// becomes 5080. Port 1024 or higher, and every port on other platforms, is returned as is.
        /// </summary>
        private static int IncrementIfMacOs(int port)
        {
            if (port < 1024 && RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // on MacOS ports below 1024 are reserved for system processes
                return port + 5000;
            }

            return port;
        }

        public override bool Equals(object obj)
        {
            // The class is sealed, so the pattern match accepts only JobReceivingOptions, and null
            // fails it, giving false.
            return ReferenceEquals(this, obj) || obj is JobReceivingOptions other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Combines the same members as Equals with multiply-by-397 and XOR. Null strings or a
            // null encoding count as 0, and the enum values are cast to int. It uses the unshifted
            // port fields, so it stays consistent with Equals on every platform.
            return ((((((((((((((((((ippPort * 397 ^ lprPort) * 397 ^ LprReceivingEnabled.GetHashCode()) * 397 ^
                                   IppReceivingEnabled.GetHashCode()) * 397 ^
                                   UseIpps.GetHashCode()) * 397 ^
                                   (CertificatePath != null ? CertificatePath.GetHashCode() : 0)) * 397 ^
                                   (CertificatePassword != null ? CertificatePassword.GetHashCode() : 0)) * 397 ^
                                   (ParseUserFromTitle != null ? ParseUserFromTitle.GetHashCode() : 0)) * 397 ^
                                   (ParseUserFromTitleDelimiter != null ? ParseUserFromTitleDelimiter.GetHashCode() : 0)) * 397 ^
                                   ParseUserFromTitleIndex) * 397 ^
                                   ParseUserFromTitlePreserverTitle.GetHashCode()) * 397 ^
                                   (LprEncoding != null ? LprEncoding.GetHashCode() : 0)) * 397 ^
                                   WaitForDataTimeout.GetHashCode()) * 397 ^
                                   RemoveInvalidCharactersFromJobTitle.GetHashCode()) * 397 ^
                                   HeaderAnalysisBufferSize.GetHashCode()) * 397 ^
                                   (int)DefaultJobLanguage) * 397 ^
                                   (int)JobAnalysisResolution) * 397 ^
                                   (int)PreviewResolution) * 397 ^
                                   LprConfirmJobReceptionImmediatelyAfterStoring.GetHashCode()) * 397 ^
                                   RemoveDelimiterAfterParsedUsername.GetHashCode();
        }
    }
}
