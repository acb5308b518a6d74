using System;

namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public partial class JobTicket : Job
    {
        /// <summary>
        /// Initializes a new instance of the JobTicket class.
        /// </summary>
        public JobTicket()
        {
            // Runs the base Job constructor first, then this class's own CustomInit, so both hooks
            // get a chance to run.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the JobTicket class.
        /// </summary>
        /// <param name="spoolerId">The spooler that has sent this job</param>
        /// <param name="jobId">The identifier of the job</param>
        /// <param name="jobTitle">The name of the job</param>
        /// <param name="owner">The user that sent this job</param>
        /// <param name="queueName">Input queue that was used for the job</param>
        /// <param name="fileSize">The size of the job</param>
        /// <param name="originAddress">The node to which we are going to send
        /// this job</param>
        /// <param name="properties">Properties of the job</param>
        /// <param name="originBillingCodeId">Id of the current billing codes
        /// on the node that has spooled this job</param>
        /// <param name="receivedOn">The date and time that JobService has
        /// received this job. Used to keep the sort order on the queue of the
        /// destination terminal</param>
        /// <param name="favorite">Set to true to mark the job as favorite</param>
        /// <param name="emergencyPrint">Set to true if you want print this job
        /// immediately. Cannot be set to true if printing fees should be
        /// applied.</param>
        public JobTicket(System.Guid spoolerId, System.Guid jobId, string jobTitle, string owner, string queueName, long fileSize, string originAddress, BaseJobProperties properties, long? originBillingCodeId = default(long?), System.DateTime? receivedOn = default(System.DateTime?), bool? favorite = default(bool?), bool? emergencyPrint = default(bool?))
            : base(spoolerId, jobId, jobTitle, owner, queueName, fileSize, originAddress, properties, originBillingCodeId, receivedOn, favorite, emergencyPrint)
        {
            // The base constructor has already set every field and run Job's CustomInit before
            // this call.
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="Microsoft.Rest.ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public override void Validate()
        {
            // Adds no checks of its own, so a ticket has exactly the same required fields as a
            // Job.
            base.Validate();
        }
    }
}
