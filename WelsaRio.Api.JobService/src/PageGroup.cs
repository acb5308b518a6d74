using Microsoft.Rest;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    public partial class PageGroup
    {
        /// <summary>
        /// Initializes a new instance of the PageGroup class.
        /// </summary>
        public PageGroup()
        {
            // ColorCoverage stays null here, so Validate will throw until it is set.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the PageGroup class.
        /// </summary>
        /// <param name="color">Color value</param>
        /// <param name="count">Number of pages in group</param>
        /// <param name="colorCoverage">Color coverage value</param>
        public PageGroup(PageColor color, int count, ColorCoverage colorCoverage)
        {
            // Color is a non-nullable enum, so it defaults to the enum's zero value when never
            // set.
            Color = color;
            // Count has no range check, so zero or negative page counts are accepted.
            Count = count;
            ColorCoverage = colorCoverage;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets color value
        /// </summary>
        [JsonProperty(PropertyName = "color")]
        public PageColor Color { get; set; }

        /// <summary>
        /// Gets or sets number of pages in group
        /// </summary>
        [JsonProperty(PropertyName = "count")]
        public int Count { get; set; }

        /// <summary>
        /// Gets or sets color coverage value
        /// </summary>
        [JsonProperty(PropertyName = "colorCoverage")]
        public ColorCoverage ColorCoverage { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        /// <exception cref="Microsoft.Rest.ValidationException">
        /// Thrown if validation fails
        /// </exception>
        public virtual void Validate()
        {
            // ColorCoverage is the only field checked, since Color and Count are value types that
            // cannot be null.
            if (ColorCoverage == null)
            {
                throw new Microsoft.Rest.ValidationException(Microsoft.Rest.ValidationRules.CannotBeNull, "ColorCoverage");
            }
            // This condition is always true here, because the null case has already thrown.
            if (ColorCoverage != null)
            {
                ColorCoverage.Validate();
            }
        }
    }
}
