namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for PreviewImageType.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PreviewImageType
    {
        /// <summary>
        /// The wire strings are MIME types, not the member names; "image/jpeg" maps to ImageJpeg
        /// both ways.
        /// </summary>
        [EnumMember(Value = "image/jpeg")]
        ImageJpeg,
        [EnumMember(Value = "image/png")]
        ImagePng,
        // Same value under the name other callers use; serialized like the member it aliases.
        Png = ImagePng
    }
}
