using System;
using Microsoft.Rest;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    public partial class JobDeletionResult
    {
        /// <summary>
        /// Initializes a new instance of the JobDeletionResult class.
        /// </summary>
        public JobDeletionResult()
        {
            // Deleted stays null after this constructor, which is neither true nor false.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the JobDeletionResult class.
        /// </summary>
        /// <param name="deleted">Marks if the job was deleted or not</param>
        /// <param name="jobId">The jobId</param>
        public JobDeletionResult(bool? deleted = default(bool?), System.Guid jobId = default(System.Guid))
        {
            // Deleted is nullable, so a result can carry a job id without saying whether deletion
            // happened.
            Deleted = deleted;
            // A default Guid here means the id was not supplied, since the parameter defaults to
            // Guid.Empty.
            JobId = jobId;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets marks if the job was deleted or not
        /// </summary>
        [JsonProperty(PropertyName = "deleted")]
        public bool? Deleted { get; set; }

        /// <summary>
        /// Gets or sets the jobId
        /// </summary>
        [JsonProperty(PropertyName = "jobId")]
        public System.Guid JobId { get; set; }
    }
}
