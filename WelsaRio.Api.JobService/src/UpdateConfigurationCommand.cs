/*
 * A Command carrying a string-to-string configuration map and a correlation id that is handed to
 * the Command base constructor.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;

    [Newtonsoft.Json.JsonObject("UpdateConfigurationCommand")]
    public class UpdateConfigurationCommand : Command
    {
        public UpdateConfigurationCommand()
        {
        }

        public UpdateConfigurationCommand(System.Guid? correlationId = default(System.Guid?), IDictionary<string, string> configuration = default(IDictionary<string, string>))
            : base(correlationId)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// The type defines no Validate method, so a null or empty map is accepted as given.
        /// </summary>
        [JsonProperty(PropertyName = "configuration")]
        public IDictionary<string, string> Configuration { get; set; }
    }
}
