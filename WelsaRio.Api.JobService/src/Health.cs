using System;

namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public partial class Health
    {
        /// <summary>
        /// Initializes a new instance of the Health class.
        /// </summary>
        public Health()
        {
            // All three properties stay null after this constructor, and the class has no Validate
            // method to reject that.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the Health class.
        /// </summary>
        /// <param name="version">Service version</param>
        /// <param name="connectedSpoolers">Connected spoolers health</param>
        /// <param name="distributedLayerNode">Distributed layer node
        /// health</param>
        public Health(string version = default(string), SpoolersHealth connectedSpoolers = default(SpoolersHealth), DistributedLayerHealth distributedLayerNode = default(DistributedLayerHealth))
        {
            // Every argument is optional, so a Health built with no arguments reports no version
            // and no component health.
            Version = version;
            ConnectedSpoolers = connectedSpoolers;
            DistributedLayerNode = distributedLayerNode;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets service version
        /// </summary>
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets connected spoolers health
        /// </summary>
        [JsonProperty(PropertyName = "connectedSpoolers")]
        public SpoolersHealth ConnectedSpoolers { get; set; }

        /// <summary>
        /// Gets or sets distributed layer node health
        /// </summary>
        [JsonProperty(PropertyName = "distributedLayerNode")]
        public DistributedLayerHealth DistributedLayerNode { get; set; }
    }
}
