/*
 * Summarizes spoolers with an optional count and a version distribution object; the type has no
 * Validate method, so both members may be null.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public class SpoolersHealth
    {
        public SpoolersHealth()
        {
        }

        public SpoolersHealth(int? count = default(int?), SpoolersHealthVersionDistribution versionDistribution = default(SpoolersHealthVersionDistribution))
        {
            Count = count;
            VersionDistribution = versionDistribution;
        }

        /// <summary>
        /// The count is not compared with the distribution's entries.
        /// </summary>
        [JsonProperty(PropertyName = "count")]
        public int? Count { get; set; }

        [JsonProperty(PropertyName = "versionDistribution")]
        public SpoolersHealthVersionDistribution VersionDistribution { get; set; }
    }
}
