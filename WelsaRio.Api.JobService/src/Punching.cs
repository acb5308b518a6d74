/*
 * Names the hole punching for a job as an enum that Newtonsoft.Json writes and reads by the
 * EnumMember strings. Some strings, such as "TopLeft" or "None", also appear in other enums here,
 * but the converter matches them only against the members of the type being read, so each one maps
 * to this type's own member.
 */
namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for Punching.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Punching
    {
        /// <summary>
        /// Unset is 0 and is the default for an unassigned field; None further down is a distinct,
        /// explicitly chosen value.
        /// </summary>
        [EnumMember(Value = "Unset")]
        Unset,
        [EnumMember(Value = "LeftTwoHoles")]
        LeftTwoHoles,
        [EnumMember(Value = "LeftThreeHoles")]
        LeftThreeHoles,
        [EnumMember(Value = "LeftFourHoles")]
        LeftFourHoles,
        [EnumMember(Value = "RightTwoHoles")]
        RightTwoHoles,
        [EnumMember(Value = "RightThreeHoles")]
        RightThreeHoles,
        [EnumMember(Value = "RightFourHoles")]
        RightFourHoles,
        [EnumMember(Value = "TopTwoHoles")]
        TopTwoHoles,
        [EnumMember(Value = "TopThreeHoles")]
        TopThreeHoles,
        [EnumMember(Value = "TopFourHoles")]
        TopFourHoles,
        [EnumMember(Value = "None")]
        None,
        /// <summary>
        /// The hole count is in the name of the edge members above but not in these position
        /// members, so the two groups are different values even when they describe the same edge.
        /// </summary>
        [EnumMember(Value = "TopLeft")]
        TopLeft,
        [EnumMember(Value = "TopRight")]
        TopRight,
        [EnumMember(Value = "BottomLeft")]
        BottomLeft,
        [EnumMember(Value = "BottomRight")]
        BottomRight,
        [EnumMember(Value = "CenterLeft")]
        CenterLeft,
        [EnumMember(Value = "CenterRight")]
        CenterRight,
        /// <summary>
        /// These members name two positions together and are single values, not flags, so they
        /// cannot be built by combining other members.
        /// </summary>
        [EnumMember(Value = "TopBottomLeft")]
        TopBottomLeft,
        [EnumMember(Value = "TopBottomRight")]
        TopBottomRight,
        [EnumMember(Value = "LeftRightBottom")]
        LeftRightBottom
    }
}
