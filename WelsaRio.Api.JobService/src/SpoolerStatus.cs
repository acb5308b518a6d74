/*
 * Reports a spooler's version, platform, architecture, mode and a list of job ids. Validate
 * requires only Version; everything else, including the job id list, may be null.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    public class SpoolerStatus
    {
        public SpoolerStatus()
        {
        }

        /// <summary>
        /// version and platform are positional; the rest default to null.
        /// </summary>
        public SpoolerStatus(string version, Platform platform, PlatformArchitecture? architecture = default(PlatformArchitecture?), IList<System.Guid> jobIds = default(IList<System.Guid>), SpoolerMode? mode = default(SpoolerMode?))
        {
            Version = version;
            Platform = platform;
            Architecture = architecture;
            JobIds = jobIds;
            Mode = mode;
        }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "platform")]
        public Platform Platform { get; set; }

        [JsonProperty(PropertyName = "architecture")]
        public PlatformArchitecture? Architecture { get; set; }

        /// <summary>
        /// An empty list and a null list both pass validation, and the ids inside are not checked.
        /// </summary>
        [JsonProperty(PropertyName = "jobIds")]
        public IList<System.Guid> JobIds { get; set; }

        [JsonProperty(PropertyName = "mode")]
        public SpoolerMode? Mode { get; set; }

        public virtual void Validate()
        {
            if (this.Version == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Version");
            }
        }
    }
}
