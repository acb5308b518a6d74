using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    /// <summary>
    /// Wraps the ids for the bulk DeleteJobs call.
    /// </summary>
    public class DeleteRequest
    {
        /// <summary>
        /// Initializes a new instance of the DeleteRequest class.
        /// </summary>
        public DeleteRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DeleteRequest class.
        /// </summary>
        public DeleteRequest(System.Collections.Generic.IList<System.Guid> ids = default(System.Collections.Generic.IList<System.Guid>))
        {
            // The list is stored as given, without validation. Null or duplicate ids reach the
            // service unchanged.
            Ids = ids;
        }

        /// <summary>
        /// Gets or sets ids (ids of deleted print jobs).
        /// </summary>
        [JsonProperty(PropertyName = "ids")]
        public System.Collections.Generic.IList<System.Guid> Ids { get; set; }

    }
}
