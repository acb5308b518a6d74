/*
 * Carries one nullable total count bound to the "Total-Count" key.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Newtonsoft.Json;

    public class RetrieveDirectQueuesHeaders
    {
        public RetrieveDirectQueuesHeaders()
        {
        }

        public RetrieveDirectQueuesHeaders(int? totalCount = default(int?))
        {
            TotalCount = totalCount;
        }

        /// <summary>
        /// This is the same key as in the other header models; a missing value stays null, not
        /// zero.
        /// </summary>
        [JsonProperty(PropertyName = "Total-Count")]
        public int? TotalCount { get; set; }
    }
}
