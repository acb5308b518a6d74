/*
 * Describes a print session: an optional id, the statuses of its jobs and the spooler that handles
 * it.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    public class PrintSession
    {
        public PrintSession()
        {
        }

        public PrintSession(System.Guid? id = default(System.Guid?), IList<PrintJobStatus> printJobStatuses = default(IList<PrintJobStatus>), SpoolerDetails spoolerDetails = default(SpoolerDetails))
        {
            Id = id;
            PrintJobStatuses = printJobStatuses;
            SpoolerDetails = spoolerDetails;
        }

        [JsonProperty(PropertyName = "id")]
        public System.Guid? Id { get; set; }

        [JsonProperty(PropertyName = "printJobStatuses")]
        public IList<PrintJobStatus> PrintJobStatuses { get; set; }

        [JsonProperty(PropertyName = "spoolerDetails")]
        public SpoolerDetails SpoolerDetails { get; set; }

        /// <summary>
        /// Only SpoolerDetails is checked, and only when it is present. A null spooler therefore
        /// passes, and its Name and Version rules apply only when a spooler exists. The job status
        /// list is not inspected.
        /// </summary>
        public virtual void Validate()
        {
            if (this.SpoolerDetails != null)
            {
                this.SpoolerDetails.Validate();
            }
        }
    }
}
