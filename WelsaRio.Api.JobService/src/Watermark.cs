/*
 * Describes a watermark by text, color, font size, rotation and position; all five are optional.
 */
namespace WelsaRio.Api.JobService.Models
{
    using Microsoft.Rest;
    using Newtonsoft.Json;

    public class Watermark
    {
        public Watermark()
        {
        }

        public Watermark(string text = default(string), string color = default(string), int? fontSize = default(int?), int? rotation = default(int?), WatermarkPosition? position = default(WatermarkPosition?))
        {
            Text = text;
            Color = color;
            FontSize = fontSize;
            Rotation = rotation;
            Position = position;
        }

        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        /// <summary>
        /// Color is free text, and no format is checked.
        /// </summary>
        [JsonProperty(PropertyName = "color")]
        public string Color { get; set; }

        [JsonProperty(PropertyName = "fontSize")]
        public int? FontSize { get; set; }

        /// <summary>
        /// FontSize and Rotation accept any integer, including zero and negatives, and no Validate
        /// method bounds them.
        /// </summary>
        [JsonProperty(PropertyName = "rotation")]
        public int? Rotation { get; set; }

        /// <summary>
        /// The string mapping for WatermarkPosition lives in WatermarkPositionEnumExtension.
        /// </summary>
        [JsonProperty(PropertyName = "position")]
        public WatermarkPosition? Position { get; set; }
    }
}
