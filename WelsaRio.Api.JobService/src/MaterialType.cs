/*
 * Names the material of a job as an enum that Newtonsoft.Json writes and reads by the EnumMember
 * strings.
 */
namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for MaterialType.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MaterialType
    {
        /// <summary>
        /// Being first, this member is 0 and is the default of an unassigned MaterialType.
        /// </summary>
        [EnumMember(Value = "Pla")]
        Pla,
        [EnumMember(Value = "Pva")]
        Pva,
        [EnumMember(Value = "Abs")]
        Abs,
        [EnumMember(Value = "Hips")]
        Hips,
        [EnumMember(Value = "PlaMax")]
        PlaMax,
        [EnumMember(Value = "PlaLite")]
        PlaLite,
        [EnumMember(Value = "PlaHtpro")]
        PlaHtpro,
        [EnumMember(Value = "NonOilen")]
        NonOilen,
        [EnumMember(Value = "PlaExtfil")]
        PlaExtfil,
        [EnumMember(Value = "Petg")]
        Petg
    }
}
