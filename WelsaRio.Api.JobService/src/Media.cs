using System;
using System.Collections.Generic;
using Microsoft.Rest;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    public partial class Media
    {
        /// <summary>
        /// Initializes a new instance of the Media class.
        /// </summary>
        public Media()
        {
            // Size and PageGroups stay null here, so Validate will throw until both are set.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the Media class.
        /// </summary>
        /// <param name="size">Size of the media</param>
        /// <param name="sheetCount">Number of calculated sheets needed for this
        /// Media</param>
        /// <param name="type">Type of the media</param>
        /// <param name="pageGroups">Pages that use this media</param>
        public Media(MediaSize size, int sheetCount, IList<PageGroup> pageGroups, MediaType? type = default(MediaType?))
        {
            // SheetCount is a plain int with no range check, so zero or negative values are
            // accepted.
            Size = size;
            SheetCount = sheetCount;
            // Type is the only optional field; null means no media type was given.
            Type = type;
            PageGroups = pageGroups;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets size of the media
        /// </summary>
        [JsonProperty(PropertyName = "size")]
        public MediaSize Size { get; set; }

        /// <summary>
        /// Gets or sets number of calculated sheets needed for this Media
        /// </summary>
        [JsonProperty(PropertyName = "sheetCount")]
        public int SheetCount { get; set; }

        /// <summary>
        /// Gets or sets type of the media
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public MediaType? Type { get; set; }

        /// <summary>
        /// Gets or sets pages that use this media
        /// </summary>
        [JsonProperty(PropertyName = "pageGroups")]
        public IList<PageGroup> PageGroups { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="Microsoft.Rest.ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            // The null checks come first, so a missing field is reported before any nested
            // validation runs.
            if (Size == null)
            {
                throw new Microsoft.Rest.ValidationException(Microsoft.Rest.ValidationRules.CannotBeNull, "Size");
            }
            if (PageGroups == null)
            {
                throw new Microsoft.Rest.ValidationException(Microsoft.Rest.ValidationRules.CannotBeNull, "PageGroups");
            }
            // This condition is always true here, because the null case has already thrown.
            if (Size != null)
            {
                Size.Validate();
            }
            if (PageGroups != null)
            {
                foreach (var element in PageGroups)
                {
                    // Null page groups are skipped, while a present group without ColorCoverage
                    // throws.
                    if (element != null)
                    {
                        element.Validate();
                    }
                }
            }
        }
    }
}
