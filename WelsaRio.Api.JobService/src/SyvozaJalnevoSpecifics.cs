using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    public partial class SyvozaJalnevoSpecifics
    {
        /// <summary>
        /// Initializes a new instance of the SyvozaJalnevoSpecifics class.
        /// </summary>
        public SyvozaJalnevoSpecifics()
        {
            // DriverJobId stays null until preview generation supplies it.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the SyvozaJalnevoSpecifics class.
        /// </summary>
        /// <param name="driverJobId">The driver job id got during preview
        /// generation</param>
        public SyvozaJalnevoSpecifics(string driverJobId = default(string))
        {
            // The id is kept as an opaque string; no format is checked.
            DriverJobId = driverJobId;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets the driver job id got during preview generation
        /// </summary>
        [JsonProperty(PropertyName = "driverJobId")]
        public string DriverJobId { get; set; }
    }
}
