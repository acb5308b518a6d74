/*
 * Bundles the tickets to print with the requesting user and device under a request id. Validate
 * requires the ticket list, asks each non-null ticket to validate itself, and validates the device
 * only when one is given.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    public class PrintRequest
    {
        public PrintRequest()
        {
        }

        public PrintRequest(System.Guid printRequestId, IList<PrintTicket> jobsForPrint, User user = default(User), Device device = default(Device))
        {
            PrintRequestId = printRequestId;
            JobsForPrint = jobsForPrint;
            User = user;
            Device = device;
        }

        /// <summary>
        /// This id is non-nullable, so it is always written to JSON, even when the parameterless
        /// constructor was used.
        /// </summary>
        [JsonProperty(PropertyName = "printRequestId")]
        public System.Guid PrintRequestId { get; set; }

        [JsonProperty(PropertyName = "jobsForPrint")]
        public IList<PrintTicket> JobsForPrint { get; set; }

        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "device")]
        public Device Device { get; set; }

        /// <summary>
        /// Unlike PrintJobCommand, a missing Device passes here, and User is never checked.
        /// </summary>
        public virtual void Validate()
        {
            if (this.JobsForPrint == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "JobsForPrint");
            }
            if (this.JobsForPrint != null)
            {
                foreach (var element in this.JobsForPrint)
                {
                    if (element != null)
                    {
                        element.Validate();
                    }
                }
            }
            if (this.Device != null)
            {
                this.Device.Validate();
            }
        }
    }
}
