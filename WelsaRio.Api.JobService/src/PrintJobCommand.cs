/*
 * Carries a print instruction as a Command: a required list of tickets, a required device, and an
 * optional session id and user, each under a camel-case JSON key. Validate rejects a missing
 * ticket list or device, then asks each non-null ticket and the device to check themselves.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// JsonObject attaches the id "PrintJobCommand" to this type's JSON contract.
    /// </summary>
    [Newtonsoft.Json.JsonObject("PrintJobCommand")]
    public class PrintJobCommand : Command
    {
        public PrintJobCommand()
        {
        }

        /// <summary>
        /// printTickets and device come first because Validate requires both; the correlation id is
        /// handed to the Command base constructor.
        /// </summary>
        public PrintJobCommand(IList<PrintTicket> printTickets, Device device, System.Guid? correlationId = default(System.Guid?), System.Guid? printSessionId = default(System.Guid?), User user = default(User))
            : base(correlationId)
        {
            PrintSessionId = printSessionId;
            PrintTickets = printTickets;
            this.Device = device;
            User = user;
        }

        [JsonProperty(PropertyName = "printSessionId")]
        public System.Guid? PrintSessionId { get; set; }

        [JsonProperty(PropertyName = "printTickets")]
        public IList<PrintTicket> PrintTickets { get; set; }

        [JsonProperty(PropertyName = "device")]
        public Device Device { get; set; }

        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        /// <summary>
        /// The checks run in a fixed order, so when both the tickets and the device are null, the
        /// PrintTickets error is the one thrown. Null entries inside the ticket list are skipped,
        /// and User and PrintSessionId are never checked.
        /// </summary>
        public virtual void Validate()
        {
            if (this.PrintTickets == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "PrintTickets");
            }
            if (this.Device == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, "Device");
            }
            if (this.PrintTickets != null)
            {
                foreach (var element in this.PrintTickets)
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
