namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public partial class PjlReplacement
    {
        /// <summary>
        /// Initializes a new instance of the PjlReplacement class.
        /// </summary>
        public PjlReplacement()
        {
            // All fields stay null after this constructor, and the class has no Validate method.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the PjlReplacement class.
        /// </summary>
        /// <param name="pattern">Regex pattern used to match a PJL
        /// command</param>
        /// <param name="replacement">New text that should be placed</param>
        /// <param name="addWhenNotFound">Indicates if the pattern is not found,
        /// the new text will be prepended to the original PJL
        /// commands</param>
        public PjlReplacement(string pattern = default(string), string replacement = default(string), bool? addWhenNotFound = default(bool?))
        {
            // Pattern is stored as plain text; it is not compiled or checked for valid regex
            // syntax here.
            Pattern = pattern;
            Replacement = replacement;
            // A null value means the setting is not supplied, which is different from false.
            AddWhenNotFound = addWhenNotFound;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets regex pattern used to match a PJL command
        /// </summary>
        [JsonProperty(PropertyName = "pattern")]
        public string Pattern { get; set; }

        /// <summary>
        /// Gets or sets new text that should be placed
        /// </summary>
        [JsonProperty(PropertyName = "replacement")]
        public string Replacement { get; set; }

        /// <summary>
        /// Gets or sets indicates if the pattern is not found, the new text
        /// will be prepended to the original PJL commands
        /// </summary>
        [JsonProperty(PropertyName = "addWhenNotFound")]
        public bool? AddWhenNotFound { get; set; }
    }
}
