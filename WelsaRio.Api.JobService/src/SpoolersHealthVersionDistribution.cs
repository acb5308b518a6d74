/*
 * Collects a JSON object whose keys are not fixed: the "unknown" key binds to Unknown, and every
 * other key lands in AdditionalProperties.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    public class SpoolersHealthVersionDistribution
    {
        public SpoolersHealthVersionDistribution()
        {
        }

        public SpoolersHealthVersionDistribution(IDictionary<string, object> additionalProperties = default(IDictionary<string, object>), int? unknown = default(int?))
        {
            // For {"unknown": 3, "a": 5}, deserializing sets Unknown to 3 and adds an entry "a"
            // holding 5; serializing writes both back as sibling keys.
            AdditionalProperties = additionalProperties;
            Unknown = unknown;
        }

        /// <summary>
        /// Holds any additional unknown properties
        /// </summary>
        [Newtonsoft.Json.JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties { get; set; }

        [JsonProperty(PropertyName = "unknown")]
        public int? Unknown { get; set; }
    }
}
