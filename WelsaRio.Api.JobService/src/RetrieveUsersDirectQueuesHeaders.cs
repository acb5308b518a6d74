/*
 * Wraps a nullable total count bound to the "Total-Count" key.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Newtonsoft.Json;

    public class RetrieveUsersDirectQueuesHeaders
    {
        public RetrieveUsersDirectQueuesHeaders()
        {
        }

        public RetrieveUsersDirectQueuesHeaders(int? totalCount = default(int?))
        {
            TotalCount = totalCount;
        }

        /// <summary>
        /// Without this name the property would bind to "TotalCount", which lacks the hyphen; a
        /// missing value stays null.
        /// </summary>
        [JsonProperty(PropertyName = "Total-Count")]
        public int? TotalCount { get; set; }
    }
}
