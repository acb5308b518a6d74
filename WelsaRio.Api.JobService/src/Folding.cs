/*
 * Names the folding applied to a job as an enum that Newtonsoft.Json writes and reads by the
 * EnumMember strings.
 */
namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for Folding.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Folding
    {
        /// <summary>
        /// Unset is 0 and is the default for an unassigned field; None is a distinct, explicitly
        /// chosen value.
        /// </summary>
        [EnumMember(Value = "Unset")]
        Unset,
        [EnumMember(Value = "InHalf")]
        InHalf,
        [EnumMember(Value = "InHalfAllTogether")]
        InHalfAllTogether,
        [EnumMember(Value = "Letter")]
        Letter,
        [EnumMember(Value = "ZShaped")]
        ZShaped,
        [EnumMember(Value = "None")]
        None,
        [EnumMember(Value = "ZLeft")]
        ZLeft,
        [EnumMember(Value = "ZRight")]
        ZRight,
        [EnumMember(Value = "CLeft")]
        CLeft,
        [EnumMember(Value = "CRight")]
        CRight
    }
}
