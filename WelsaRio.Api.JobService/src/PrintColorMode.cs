namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for PrintColorMode.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PrintColorMode
    {
        [EnumMember(Value = "Auto")]
        Auto,
        [EnumMember(Value = "Color")]
        Color,
        [EnumMember(Value = "Monochrome")]
        Monochrome,
        [EnumMember(Value = "Grayscale")]
        Grayscale,
        // Same value under the name other callers use; serialized like the member it aliases.
        MonoChrome = Monochrome
    }
}
