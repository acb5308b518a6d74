/*
 * Holds one vendor-specific setting, an optional user code string, which VendorSpecifics places
 * beside its other vendor block.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public class RicohSpecifics
    {
        public RicohSpecifics()
        {
        }

        public RicohSpecifics(string userCode = default(string))
        {
            UserCode = userCode;
        }

        /// <summary>
        /// No format or length check applies, and null is allowed.
        /// </summary>
        [JsonProperty(PropertyName = "userCode")]
        public string UserCode { get; set; }
    }
}
