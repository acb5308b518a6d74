/*
 * Names a processor architecture, serialized by its EnumMember strings; X64 is 0 and the default.
 */
namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for PlatformArchitecture.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PlatformArchitecture
    {
        [EnumMember(Value = "X64")]
        X64,
        [EnumMember(Value = "Arm64")]
        Arm64
    }
}
