using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    /// <summary>
    /// Defines headers for CreatePrintSession operation.
    /// </summary>
    public class CreatePrintSessionHeaders
    {
        /// <summary>
        /// Initializes a new instance of the CreatePrintSessionHeaders class.
        /// </summary>
        public CreatePrintSessionHeaders()
        {
        }

        /// <summary>
        /// Initializes a new instance of the CreatePrintSessionHeaders class.
        /// </summary>
        public CreatePrintSessionHeaders(string location = default(string))
        {
            // Holds the value of the Location response header returned when a session is created.
            Location = location;
        }

        /// <summary>
        /// Gets or sets generated URL for print sessions.
        /// </summary>
        [JsonProperty(PropertyName = "Location")]
        public string Location { get; set; }

    }
}
