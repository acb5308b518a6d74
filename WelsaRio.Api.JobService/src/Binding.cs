/*
 * Names the binding edge or style of a print job as an enum that Newtonsoft.Json writes and reads
 * as the string in each EnumMember attribute rather than as its number.
 */
namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for Binding.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Binding
    {
        /// <summary>
        /// Unset is declared first, so it is 0 and is what an unassigned Binding field holds; None
        /// is a separate member with its own value.
        /// </summary>
        [EnumMember(Value = "Unset")]
        Unset,
        [EnumMember(Value = "Top")]
        Top,
        [EnumMember(Value = "Left")]
        Left,
        [EnumMember(Value = "Right")]
        Right,
        [EnumMember(Value = "LongEdge")]
        LongEdge,
        [EnumMember(Value = "ShortEdge")]
        ShortEdge,
        [EnumMember(Value = "None")]
        None,
        [EnumMember(Value = "TopLeft")]
        TopLeft,
        [EnumMember(Value = "BottomLeft")]
        BottomLeft,
        [EnumMember(Value = "GlueTopLeft")]
        GlueTopLeft,
        [EnumMember(Value = "GlueBottomLeft")]
        GlueBottomLeft,
        [EnumMember(Value = "Booklet")]
        Booklet
    }
}
