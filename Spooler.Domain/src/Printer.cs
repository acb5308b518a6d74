/*
 * Describes a target printer: its address, vendor, delivery method, accounting mode, job text
 * encoding, optional queue and allowed system tags. Equality and hashing use only HostName, so two
 * printers on the same host compare equal whatever their port.
 */
using System.Text;
using Newtonsoft.Json;

namespace Spooler.Domain
{
    public class Printer
    {
        public Printer(string hostName, int port, PrinterVendor vendor, DeliveryMethod deliveryMethod , bool offlineAccounting, string jobEncoding, string? printQueue, Tag[] systemTags)
        {
            HostName = hostName;
            Port = port;
            Vendor = vendor;
            DeliveryMethod = deliveryMethod;
            OfflineAccounting = offlineAccounting;
            // An unknown encoding name never makes construction fail, because ParseEncoding falls
            // back to UTF-8.
            JobEncoding = ParseEncoding(jobEncoding);
            PrintQueue = printQueue;
            SystemTags = systemTags;
            // Every printer starts available; IsAvailable is the only settable property.
            IsAvailable = true;
        }

        public string HostName { get; }
        public int Port { get; }
        public PrinterVendor Vendor { get; }
        public DeliveryMethod DeliveryMethod { get; }
        public bool OfflineAccounting { get; }
        public string? PrintQueue { get; }
        [JsonConverter(typeof(EncodingConverter))]
        public Encoding JobEncoding { get; }
        /// <summary>
        /// Serialized as "allowSystemTags" rather than under the property name.
        /// </summary>
        [JsonProperty("allowSystemTags")]
        public Tag[] SystemTags { get; }

        public bool IsAvailable { get; set; }

        private Encoding ParseEncoding(string jobEncoding)
        {
            try
            {
                return Encoding.GetEncoding(jobEncoding);
            }
            catch
            {
                return Encoding.UTF8;
            }
        }

        public override bool Equals(object? obj)
        {
            // A null or non-Printer argument yields null, which, given a non-null HostName,
            // compares unequal.
            return (obj as Printer)?.HostName == HostName;
        }

        public override int GetHashCode()
        {
            return HostName.GetHashCode();
        }
    }
}
