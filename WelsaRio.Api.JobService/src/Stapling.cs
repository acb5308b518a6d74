/*
 * Names the stapling for a job as an enum that Newtonsoft.Json writes and reads by the EnumMember
 * strings.
 */
namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for Stapling.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Stapling
    {
        /// <summary>
        /// Unset is 0 and is the default for an unassigned field; None is a distinct, explicitly
        /// chosen value.
        /// </summary>
        [EnumMember(Value = "Unset")]
        Unset,
        [EnumMember(Value = "TopLeftOneStaple")]
        TopLeftOneStaple,
        [EnumMember(Value = "TopRightOneStaple")]
        TopRightOneStaple,
        [EnumMember(Value = "TopTwoStaples")]
        TopTwoStaples,
        [EnumMember(Value = "LeftTwoStaples")]
        LeftTwoStaples,
        [EnumMember(Value = "RightTwoStaples")]
        RightTwoStaples,
        [EnumMember(Value = "None")]
        None,
        /// <summary>
        /// These position members are separate from the staple-count members above, so TopLeft and
        /// TopLeftOneStaple do not compare equal.
        /// </summary>
        [EnumMember(Value = "TopLeft")]
        TopLeft,
        [EnumMember(Value = "TopRight")]
        TopRight,
        [EnumMember(Value = "BottomLeft")]
        BottomLeft,
        [EnumMember(Value = "BottomRight")]
        BottomRight,
        [EnumMember(Value = "DualLeft")]
        DualLeft
    }
}
