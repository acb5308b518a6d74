using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    /// <summary>
    /// Holds one JobDeletionResult per job in the bulk deletion.
    /// </summary>
    public class DeletionResult
    {
        /// <summary>
        /// Initializes a new instance of the DeletionResult class.
        /// </summary>
        public DeletionResult()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DeletionResult class.
        /// </summary>
        public DeletionResult(System.Collections.Generic.IList<JobDeletionResult> results = default(System.Collections.Generic.IList<JobDeletionResult>))
        {
            // Results may be null when the service omits the field.
            Results = results;
        }

        /// <summary>
        /// Gets results.
        /// </summary>
        [JsonProperty(PropertyName = "results")]
        public System.Collections.Generic.IList<JobDeletionResult> Results { get; set; }

    }
}
