using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    /// <summary>
    /// Inherits CorrelationId from Command and adds the ids of the job tickets it covers.
    /// </summary>
    [Newtonsoft.Json.JsonObject("DeleteJobCommand")]
    public class DeleteJobCommand : Command
    {
        /// <summary>
        /// Initializes a new instance of the DeleteJobCommand class.
        /// </summary>
        public DeleteJobCommand()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DeleteJobCommand class.
        /// </summary>
        public DeleteJobCommand(System.Guid? correlationId = default(System.Guid?), System.Collections.Generic.IList<System.Guid> jobIds = default(System.Collections.Generic.IList<System.Guid>))
            : base(correlationId)
        {
            // A null list is kept as null, and an empty list is kept as an empty list.
            JobIds = jobIds;
        }

        /// <summary>
        /// Gets or sets jobIds (ids of deleted jobTickets).
        /// </summary>
        [JsonProperty(PropertyName = "jobIds")]
        public System.Collections.Generic.IList<System.Guid> JobIds { get; set; }

    }
}
