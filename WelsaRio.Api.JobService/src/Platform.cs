namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for Platform.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Platform
    {
        /// <summary>
        /// Windows is value 0 and so is what an unset Platform serializes as.
        /// </summary>
        [EnumMember(Value = "Windows")]
        Windows,
        [EnumMember(Value = "MacOS")]
        MacOS,
        [EnumMember(Value = "Linux")]
        Linux,
        // Same value under the name other callers use; serialized like the member it aliases.
        Mac = MacOS
    }
}
