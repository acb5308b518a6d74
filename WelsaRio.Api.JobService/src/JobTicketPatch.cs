namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public partial class JobTicketPatch
    {
        /// <summary>
        /// Initializes a new instance of the JobTicketPatch class.
        /// </summary>
        public JobTicketPatch()
        {
            // Favorite stays null here; in a patch, null means the value is left out, not set to
            // false.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the JobTicketPatch class.
        /// </summary>
        /// <param name="favorite">Set to true to mark the job as favorite</param>
        public JobTicketPatch(bool? favorite = default(bool?))
        {
            // A patch carries only this one field, so other job data cannot be changed through
            // this type.
            Favorite = favorite;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets set to true to mark the job as favorite
        /// </summary>
        [JsonProperty(PropertyName = "favorite")]
        public bool? Favorite { get; set; }
    }
}
