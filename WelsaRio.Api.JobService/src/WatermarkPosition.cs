/*
 * Names where a watermark sits on the page, as an enum serialized by its EnumMember strings.
 */
namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for WatermarkPosition.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum WatermarkPosition
    {
        /// <summary>
        /// The nine members run row by row, so a member's number is 3 × row + column, counting from
        /// 0: MiddleCenter is 3 × 1 + 1 = 4, and TopLeft, being 0, is the default.
        /// </summary>
        [EnumMember(Value = "TopLeft")]
        TopLeft,
        [EnumMember(Value = "TopCenter")]
        TopCenter,
        [EnumMember(Value = "TopRight")]
        TopRight,
        [EnumMember(Value = "MiddleLeft")]
        MiddleLeft,
        [EnumMember(Value = "MiddleCenter")]
        MiddleCenter,
        [EnumMember(Value = "MiddleRight")]
        MiddleRight,
        [EnumMember(Value = "BottomLeft")]
        BottomLeft,
        [EnumMember(Value = "BottomCenter")]
        BottomCenter,
        [EnumMember(Value = "BottomRight")]
        BottomRight
    }
}
