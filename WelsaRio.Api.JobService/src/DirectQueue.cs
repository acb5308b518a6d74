using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    /// <summary>
    /// Every field is an optional string, so any of them may be null.
    /// </summary>
    public class DirectQueue
    {
        /// <summary>
        /// Initializes a new instance of the DirectQueue class.
        /// </summary>
        public DirectQueue()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DirectQueue class.
        /// </summary>
        public DirectQueue(string name = default(string), string deviceName = default(string), string deviceLocation = default(string))
        {
            // The arguments are stored as given, without validation.
            Name = name;
            DeviceName = deviceName;
            DeviceLocation = deviceLocation;
        }

        /// <summary>
        /// Gets or sets name of the print queue (share name).
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets name of the device.
        /// </summary>
        [JsonProperty(PropertyName = "deviceName")]
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets location of the device.
        /// </summary>
        [JsonProperty(PropertyName = "deviceLocation")]
        public string DeviceLocation { get; set; }

    }
}
