/*
 * A Command carrying four optional strings, named for a version, an executable, a package
 * signature and a signature validation certificate, plus a correlation id passed to the base
 * constructor.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    [Newtonsoft.Json.JsonObject("UpdateSpoolerCommand")]
    public class UpdateSpoolerCommand : Command
    {
        public UpdateSpoolerCommand()
        {
        }

        /// <summary>
        /// Every parameter is optional, and the type defines no Validate method, so any combination
        /// of null fields is accepted. The strings are stored without parsing or checks.
        /// </summary>
        public UpdateSpoolerCommand(System.Guid? correlationId = default(System.Guid?), string version = default(string), string executable = default(string), string packageSignature = default(string), string signatureValidationCertificate = default(string))
            : base(correlationId)
        {
            Version = version;
            Executable = executable;
            PackageSignature = packageSignature;
            SignatureValidationCertificate = signatureValidationCertificate;
        }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "executable")]
        public string Executable { get; set; }

        [JsonProperty(PropertyName = "packageSignature")]
        public string PackageSignature { get; set; }

        [JsonProperty(PropertyName = "signatureValidationCertificate")]
        public string SignatureValidationCertificate { get; set; }
    }
}
