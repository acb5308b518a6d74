/*
 * Groups two optional vendor-specific blocks, each serialized under its own camel-case key; either
 * or both may be null.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public class VendorSpecifics
    {
        public VendorSpecifics()
        {
        }

        /// <summary>
        /// The type has no Validate method, so neither block is checked when a PrintTicket carries
        /// it.
        /// </summary>
        public VendorSpecifics(SyvozaJalnevoSpecifics syvozaJalnevo = default(SyvozaJalnevoSpecifics), RicohSpecifics ricoh = default(RicohSpecifics))
        {
            SyvozaJalnevo = syvozaJalnevo;
            Ricoh = ricoh;
        }

        [JsonProperty(PropertyName = "syvozaJalnevo")]
        public SyvozaJalnevoSpecifics SyvozaJalnevo { get; set; }

        [JsonProperty(PropertyName = "ricoh")]
        public RicohSpecifics Ricoh { get; set; }
    }
}
