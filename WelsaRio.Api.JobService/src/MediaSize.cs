using Microsoft.Rest;
using Newtonsoft.Json;

namespace WelsaRio.Api.JobService.Models
{
    public partial class MediaSize
    {
        /// <summary>
        /// Initializes a new instance of the MediaSize class.
        /// </summary>
        public MediaSize()
        {
            // Height and Width default to zero with this constructor, and Validate does not reject
            // zero.
            CustomInit();
        }

        /// <summary>
        /// Initializes a new instance of the MediaSize class.
        /// </summary>
        /// <param name="height">Height in millimeters</param>
        /// <param name="width">Width in millimeters</param>
        /// <param name="format">File format name of the media standard size</param>
        public MediaSize(int height, int width, string format = default(string))
        {
            // Height and Width are in millimetres, for example 297 by 210 for a portrait A4 sheet.
            Height = height;
            Width = width;
            // Format is optional; the numeric size is kept even when no standard name is given.
            Format = format;
            CustomInit();
        }

        /// <summary>
        /// An initialization method that performs custom operations like setting defaults
        /// </summary>
        partial void CustomInit();

        /// <summary>
        /// Gets or sets height in millimeters
        /// </summary>
        [JsonProperty(PropertyName = "height")]
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets width in millimeters
        /// </summary>
        [JsonProperty(PropertyName = "width")]
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets file format name of the media standard size
        /// </summary>
        [JsonProperty(PropertyName = "format")]
        public string Format { get; set; }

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
