namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for Sides.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Sides
    {
        /// <summary>
        /// OneSided is value 0 and so is the default. The two-sided members name the flip edge,
        /// unlike Binding's separate LongEdge and ShortEdge.
        /// </summary>
        [EnumMember(Value = "OneSided")]
        OneSided,
        [EnumMember(Value = "TwoSidedLongEdge")]
        TwoSidedLongEdge,
        [EnumMember(Value = "TwoSidedShortEdge")]
        TwoSidedShortEdge,
        // Same value under the name other callers use; serialized like the member it aliases.
        Simplex = OneSided,
        Duplex = TwoSidedLongEdge
    }
}
