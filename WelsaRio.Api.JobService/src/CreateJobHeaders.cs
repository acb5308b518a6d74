using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    /// <summary>
    /// Defines headers for CreateJob operation.
    /// </summary>
    public class CreateJobHeaders
    {
        /// <summary>
        /// Initializes a new instance of the CreateJobHeaders class.
        /// </summary>
        public CreateJobHeaders()
        {
        }

        /// <summary>
        /// Initializes a new instance of the CreateJobHeaders class.
        /// </summary>
        public CreateJobHeaders(string location = default(string))
        {
            // Holds the value of the Location response header, not a body field.
            Location = location;
        }

        /// <summary>
        /// Gets or sets generated URL for the job.
        /// </summary>
        [JsonProperty(PropertyName = "Location")]
        public string Location { get; set; }

    }
}
