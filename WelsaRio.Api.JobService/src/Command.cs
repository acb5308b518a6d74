using System;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    /// <summary>
    /// Base type for spooler commands. Subclasses such as DeleteJobCommand add the payload.
    /// </summary>
    [Newtonsoft.Json.JsonObject("Command")]
    public class Command
    {
        /// <summary>
        /// Initializes a new instance of the Command class.
        /// </summary>
        public Command()
        {
        }

        /// <summary>
        /// Initializes a new instance of the Command class.
        /// </summary>
        public Command(System.Guid? correlationId = default(System.Guid?))
        {
            // A null correlation id is allowed and is sent as null.
            CorrelationId = correlationId;
        }

        /// <summary>
        /// Gets or sets correlationId is guid of this exact command. It can be empty.
        /// </summary>
        [JsonProperty(PropertyName = "correlationId")]
        public System.Guid? CorrelationId { get; set; }

    }
}
