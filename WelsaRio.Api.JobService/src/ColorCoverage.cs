using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    /// <summary>
    /// Each coverage value is a double, so a field missing from JSON deserializes as 0 rather than
    /// as unset.
    /// </summary>
    public class ColorCoverage
    {
        /// <summary>
        /// Initializes a new instance of the ColorCoverage class.
        /// </summary>
        public ColorCoverage()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ColorCoverage class.
        /// </summary>
        public ColorCoverage(double c, double m, double y, double k, double gray, double area)
        {
            // Every argument is required, even though the documentation calls each field optional.
            // Pass 0 where a value is absent.
            C = c;
            M = m;
            Y = y;
            K = k;
            Gray = gray;
            Area = area;
        }

        /// <summary>
        /// Gets or sets percentage of cyan color coverage (optional).
        /// </summary>
        [JsonProperty(PropertyName = "c")]
        public double C { get; set; }

        /// <summary>
        /// Gets or sets percentage of magenta color coverage (optional).
        /// </summary>
        [JsonProperty(PropertyName = "m")]
        public double M { get; set; }

        /// <summary>
        /// Gets or sets percentage of yellow color coverage (optional).
        /// </summary>
        [JsonProperty(PropertyName = "y")]
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets percentage of black (key) color coverage (optional).
        /// </summary>
        [JsonProperty(PropertyName = "k")]
        public double K { get; set; }

        /// <summary>
        /// Gets or sets percentage of gray color coverage (optional).
        /// </summary>
        [JsonProperty(PropertyName = "gray")]
        public double Gray { get; set; }

        /// <summary>
        /// Gets or sets percentage of area with color (optional).
        /// </summary>
        [JsonProperty(PropertyName = "area")]
        public double Area { get; set; }

        /// <summary>
        /// Validate the object.
        /// </summary>
        public virtual void Validate()
        {
        }
    }
}
