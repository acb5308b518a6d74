/*
 * Three printer kinds serialized by their EnumMember strings; DeeGreen is 0 and the default.
 */
namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for PrinterType.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PrinterType
    {
        [EnumMember(Value = "DeeGreen")]
        DeeGreen,
        [EnumMember(Value = "DeeRed")]
        DeeRed,
        [EnumMember(Value = "DeeBlue")]
        DeeBlue
    }
}
