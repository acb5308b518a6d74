using System.Collections.Generic;
using Microsoft.Rest;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    [Newtonsoft.Json.JsonObject("JobProperties")]
    public partial class JobProperties : BaseJobProperties
    {
        /// <summary>
        /// Initializes a new instance of the JobProperties class.
        /// </summary>
        public JobProperties()
        {
            // JobLanguages stays null after this constructor, so Validate will throw until it is
            // set.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the JobProperties class.
        /// </summary>
        /// <param name="jobLanguages">A list of the job languages in the file
        /// (sorted descending by percentage)</param>
        /// <param name="pages">The number of pages</param>
        /// <param name="copies">The number of copies</param>
        /// <param name="sides">The sides value</param>
        /// <param name="isColor">The value that indicates if job is color or
        /// mono</param>
        /// <param name="medias">Describing the media for the job</param>
        /// <param name="advancedFinishingOptions">The advanced finishing
        /// options</param>
        public JobProperties(IList<JobLanguage> jobLanguages, int? pages = default(int?), int? copies = default(int?), Sides? sides = default(Sides?), bool? isColor = default(bool?), IList<Media> medias = default(IList<Media>), AdvancedFinishingOptions advancedFinishingOptions = default(AdvancedFinishingOptions))
        {
            // JobLanguages is the only required argument; the list is kept as given, and its order
            // is expected to run from highest to lowest percentage.
            JobLanguages = jobLanguages;
            // Pages and Copies are nullable, and no range check is made, so zero or negative
            // counts are accepted.
            Pages = pages;
            Copies = copies;
            Sides = sides;
            IsColor = isColor;
            Medias = medias;
            AdvancedFinishingOptions = advancedFinishingOptions;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets a list of the job languages in the file (sorted
        /// descending by percentage)
        /// </summary>
        [JsonProperty(PropertyName = "jobLanguages")]
        public IList<JobLanguage> JobLanguages { get; set; }

        /// <summary>
        /// Gets or sets the number of pages
        /// </summary>
        [JsonProperty(PropertyName = "pages")]
        public int? Pages { get; set; }

        /// <summary>
        /// Gets or sets the number of copies
        /// </summary>
        [JsonProperty(PropertyName = "copies")]
        public int? Copies { get; set; }

        /// <summary>
        /// Gets or sets the sides value
        /// </summary>
        [JsonProperty(PropertyName = "sides")]
        public Sides? Sides { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates if job is color or mono
        /// </summary>
        [JsonProperty(PropertyName = "isColor")]
        public bool? IsColor { get; set; }

        /// <summary>
        /// Gets or sets describing the media for the job
        /// </summary>
        [JsonProperty(PropertyName = "medias")]
        public IList<Media> Medias { get; set; }

        /// <summary>
        /// Gets or sets the advanced finishing options
        /// </summary>
        [JsonProperty(PropertyName = "advancedFinishingOptions")]
        public AdvancedFinishingOptions AdvancedFinishingOptions { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="Microsoft.Rest.ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            // A null list is rejected, but an empty list passes.
            if (JobLanguages == null)
            {
                throw new Microsoft.Rest.ValidationException(Microsoft.Rest.ValidationRules.CannotBeNull, "JobLanguages");
            }
            // Medias is optional, so a null list is skipped instead of failing.
            if (Medias != null)
            {
                foreach (var element in Medias)
                {
                    // Null entries inside Medias are skipped silently rather than rejected.
                    if (element != null)
                    {
                        // Each Media throws on its own missing Size or PageGroups, so one bad
                        // entry fails the whole job properties check.
                        element.Validate();
                    }
                }
            }
        }
    }
}
