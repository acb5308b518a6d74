/*
 * Says how a page is coloured, serialized by its EnumMember strings; Blank is 0 and thus the
 * default.
 */
namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for PageColor.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PageColor
    {
        [EnumMember(Value = "Blank")]
        Blank,
        [EnumMember(Value = "BlackAndWhite")]
        BlackAndWhite,
        [EnumMember(Value = "Color")]
        Color
    }
}
