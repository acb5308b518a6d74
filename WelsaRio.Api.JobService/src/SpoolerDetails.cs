/*
 * Identifies a spooler by id, name, version and platform, with an optional mode and architecture.
 * Validate enforces only the two string fields, and PrintSession calls it when the session holds a
 * spooler.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public class SpoolerDetails
    {
        public SpoolerDetails()
        {
        }

        /// <summary>
        /// id, name, version and platform are positional; mode and architecture may be omitted.
        /// </summary>
        public SpoolerDetails(System.Guid id, string name, string version, Platform platform, SpoolerMode? mode = default(SpoolerMode?), PlatformArchitecture? architecture = default(PlatformArchitecture?))
        {
            Id = id;
            Mode = mode;
            Name = name;
            Version = version;
            Platform = platform;
            Architecture = architecture;
        }

        /// <summary>
        /// This id is non-nullable, so it is always serialized.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public System.Guid Id { get; set; }

        [JsonProperty(PropertyName = "mode")]
        public SpoolerMode? Mode { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "platform")]
        public Platform Platform { get; set; }

        [JsonProperty(PropertyName = "architecture")]
        public PlatformArchitecture? Architecture { get; set; }

        /// <summary>
        /// Name is checked before Version, so if both are null the Name error is thrown. Empty
        /// strings pass, and Id and Platform are not checked.
        /// </summary>
        public virtual void Validate()
        {
            if (this.Name == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Name");
            }
            if (this.Version == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Version");
            }
        }
    }
}
