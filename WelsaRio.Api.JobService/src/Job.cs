using System;
using Microsoft.Rest;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    public partial class Job
    {
        /// <summary>
        /// Initializes a new instance of the Job class.
        /// </summary>
        public Job()
        {
            // Leaves every reference property null, so Validate will throw until JobTitle, Owner,
            // QueueName, OriginAddress and Properties are set.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the Job class.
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
        public Job(System.Guid spoolerId, System.Guid jobId, string jobTitle, string owner, string queueName, long fileSize, string originAddress, BaseJobProperties properties, long? originBillingCodeId = default(long?), System.DateTime? receivedOn = default(System.DateTime?), bool? favorite = default(bool?), bool? emergencyPrint = default(bool?))
        {
            // SpoolerId, JobId and FileSize are value types, so they are always present even when
            // never set, as Guid.Empty or zero.
            SpoolerId = spoolerId;
            JobId = jobId;
            JobTitle = jobTitle;
            Owner = owner;
            QueueName = queueName;
            FileSize = fileSize;
            OriginAddress = originAddress;
            Properties = properties;
            // The four trailing values are nullable and optional; null means the value was not
            // supplied, not false or zero.
            OriginBillingCodeId = originBillingCodeId;
            ReceivedOn = receivedOn;
            Favorite = favorite;
            // Only stored here; nothing in this class checks it against printing fees.
            EmergencyPrint = emergencyPrint;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets the spooler that has sent this job
        /// </summary>
        [JsonProperty(PropertyName = "spoolerId")]
        public System.Guid SpoolerId { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the job
        /// </summary>
        [JsonProperty(PropertyName = "jobId")]
        public System.Guid JobId { get; set; }

        /// <summary>
        /// Gets or sets the name of the job
        /// </summary>
        [JsonProperty(PropertyName = "jobTitle")]
        public string JobTitle { get; set; }

        /// <summary>
        /// Gets or sets the user that sent this job
        /// </summary>
        [JsonProperty(PropertyName = "owner")]
        public string Owner { get; set; }

        /// <summary>
        /// Gets or sets input queue that was used for the job
        /// </summary>
        [JsonProperty(PropertyName = "queueName")]
        public string QueueName { get; set; }

        /// <summary>
        /// Gets or sets the size of the job
        /// </summary>
        [JsonProperty(PropertyName = "fileSize")]
        public long FileSize { get; set; }

        /// <summary>
        /// Gets or sets the node to which we are going to send this job
        /// </summary>
        [JsonProperty(PropertyName = "originAddress")]
        public string OriginAddress { get; set; }

        /// <summary>
        /// Gets or sets properties of the job
        /// </summary>
        [JsonProperty(PropertyName = "properties")]
        public BaseJobProperties Properties { get; set; }

        /// <summary>
        /// Gets or sets id of the current billing codes on the node that has
        /// spooled this job
        /// </summary>
        [JsonProperty(PropertyName = "originBillingCodeId")]
        public long? OriginBillingCodeId { get; set; }

        /// <summary>
        /// Gets or sets the date and time that JobService has received this
        /// job. Used to keep the sort order on the queue of the destination
        /// terminal
        /// </summary>
        [JsonProperty(PropertyName = "receivedOn")]
        public System.DateTime? ReceivedOn { get; set; }

        /// <summary>
        /// Gets or sets set to true to mark the job as favorite
        /// </summary>
        [JsonProperty(PropertyName = "favorite")]
        public bool? Favorite { get; set; }

        /// <summary>
        /// Gets or sets set to true if you want print this job immediately.
        /// Cannot be set to true if printing fees should be applied.
        /// </summary>
        [JsonProperty(PropertyName = "emergencyPrint")]
        public bool? EmergencyPrint { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="Microsoft.Rest.ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            // The checks run in this order and stop at the first failure, so only the first
            // missing field is named in the exception.
            if (JobTitle == null)
            {
                throw new Microsoft.Rest.ValidationException(Microsoft.Rest.ValidationRules.CannotBeNull, "JobTitle");
            }
            if (Owner == null)
            {
                throw new Microsoft.Rest.ValidationException(Microsoft.Rest.ValidationRules.CannotBeNull, "Owner");
            }
            if (QueueName == null)
            {
                throw new Microsoft.Rest.ValidationException(Microsoft.Rest.ValidationRules.CannotBeNull, "QueueName");
            }
            if (OriginAddress == null)
            {
                throw new Microsoft.Rest.ValidationException(Microsoft.Rest.ValidationRules.CannotBeNull, "OriginAddress");
            }
            // Only null is checked; the Properties object itself is not validated here, so its own
            // rules are not applied by this call.
            if (Properties == null)
            {
                throw new Microsoft.Rest.ValidationException(Microsoft.Rest.ValidationRules.CannotBeNull, "Properties");
            }
        }
    }
}
