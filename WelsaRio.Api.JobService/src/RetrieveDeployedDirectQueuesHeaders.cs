/*
 * Holds a single nullable integer read from the "Total-Count" key.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Newtonsoft.Json;

    public class RetrieveDeployedDirectQueuesHeaders
    {
        public RetrieveDeployedDirectQueuesHeaders()
        {
        }

        public RetrieveDeployedDirectQueuesHeaders(int? totalCount = default(int?))
        {
            TotalCount = totalCount;
        }

        /// <summary>
        /// This hyphenated, capitalized key differs from the camel-case keys used elsewhere; when
        /// the key is absent, the value stays null.
        /// </summary>
        [JsonProperty(PropertyName = "Total-Count")]
        public int? TotalCount { get; set; }
    }
}
