using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    /// <summary>
    /// Available is nullable, so a missing field means "not reported" rather than false.
    /// </summary>
    public class DistributedLayerHealth
    {
        /// <summary>
        /// Initializes a new instance of the DistributedLayerHealth class.
        /// </summary>
        public DistributedLayerHealth()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DistributedLayerHealth class.
        /// </summary>
        public DistributedLayerHealth(bool? available = default(bool?))
        {
            // A null value stays null, which is distinct from false.
            Available = available;
        }

        /// <summary>
        /// Gets or sets status of the service.
        /// </summary>
        [JsonProperty(PropertyName = "available")]
        public bool? Available { get; set; }

    }
}
