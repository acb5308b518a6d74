/*
 * Mutable settings holder with no logic: addresses and ports for job delivery and a messaging
 * endpoint, a job prefix, a queue name, and flags for PDF handling, compression, encryption and
 * certificate checks.
 */
namespace Ipp.Server
{
    public class JobSenderConfiguration
    {
        public string JobDeliveryIp { get; set; }
        public int JobDeliveryport { get; set; }
        public string MessagingEndpointIp { get; set; }
        public int MessagingEndpointPort { get; set; }
        public string JobPrefix { get; set; }
        public bool PdfValidation { get; set; }
        public bool ConvertToPdfA { get; set; }
        public string Queue { get; set; }
        public bool CompressData { get; set; }
        public bool SendEncrypted { get; set; }
        public string CertificateHash { get; set; }
        public bool ValidateSpoolerCertificate { get; set; }
    }
}
