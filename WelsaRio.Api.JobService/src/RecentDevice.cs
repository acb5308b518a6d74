/*
 * Pairs a device with an optional timestamp; Validate requires the device and then lets it check
 * itself.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System;

    public class RecentDevice
    {
        public RecentDevice()
        {
        }

        /// <summary>
        /// device is positional and required by Validate; timestamp may be omitted and then stays
        /// null.
        /// </summary>
        public RecentDevice(Device device, DateTime? timestamp = default(DateTime?))
        {
            Device = device;
            Timestamp = timestamp;
        }

        [JsonProperty(PropertyName = "device")]
        public Device Device { get; set; }

        [JsonProperty(PropertyName = "timestamp")]
        public DateTime? Timestamp { get; set; }

        public virtual void Validate()
        {
            if (this.Device == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Device");
            }
            if (this.Device != null)
            {
                this.Device.Validate();
            }
        }
    }
}
