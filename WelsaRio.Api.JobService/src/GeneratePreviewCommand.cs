using System;
using Microsoft.Rest;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    [Newtonsoft.Json.JsonObject("GeneratePreviewCommand")]
    public partial class GeneratePreviewCommand : Command
    {
        /// <summary>
        /// Initializes a new instance of the GeneratePreviewCommand class.
        /// </summary>
        public GeneratePreviewCommand()
        {
            // CustomInit is a partial method with no body here, so this call does nothing unless
            // another part of the class supplies one.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the GeneratePreviewCommand class.
        /// </summary>
        /// <param name="jobId">The job Id to generate preview file for</param>
        /// <param name="originAddress">The address of the Distributed Layer
        /// node that should execute the command</param>
        /// <param name="correlationId">An identifier for correlating a command
        /// with its execution result</param>
        public GeneratePreviewCommand(System.Guid jobId, System.Guid? correlationId = default(System.Guid?), string originAddress = default(string))
            : base(correlationId)
        {
            // JobId is a Guid and cannot be null; the parameterless constructor leaves it as
            // Guid.Empty.
            JobId = jobId;
            // OriginAddress may stay null because the constructor gives it a default and Validate
            // does not check it.
            OriginAddress = originAddress;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets the job Id to generate preview file for
        /// </summary>
        [JsonProperty(PropertyName = "jobId")]
        public System.Guid JobId { get; set; }

        /// <summary>
        /// Gets or sets the address of the Distributed Layer node that should
        /// execute the command
        /// </summary>
        [JsonProperty(PropertyName = "originAddress")]
        public string OriginAddress { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="Microsoft.Rest.ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
        }
    }
}
