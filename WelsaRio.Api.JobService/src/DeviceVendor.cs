/*
 * Lists the device vendors a job can name, as an enum that Newtonsoft.Json writes and reads by the
 * EnumMember strings. Each string matches its member name letter for letter, so renaming a member
 * without its attribute changes only the C# name and leaves the JSON unchanged. The numbers follow
 * declaration order from 0, so inserting a member anywhere but the end shifts every later value
 * for code that stores or compares the integers.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelsaRio.Api.JobService.Models
{
    /// <summary>
    /// Defines values for DeviceVendor.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceVendor
    {
        /// <summary>
        /// Unknown comes first, so it is 0 and is the value of a DeviceVendor that was never set.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Unknown")]
        Unknown,
        [System.Runtime.Serialization.EnumMember(Value = "SyvozaJalnevo")]
        SyvozaJalnevo,
        [System.Runtime.Serialization.EnumMember(Value = "Xerox")]
        Xerox,
        [System.Runtime.Serialization.EnumMember(Value = "Epson")]
        Epson,
        [System.Runtime.Serialization.EnumMember(Value = "Toshiba")]
        Toshiba,
        [System.Runtime.Serialization.EnumMember(Value = "Sharp")]
        Sharp,
        /// <summary>
        /// Members that share a prefix with another member, here and further down, are separate
        /// values with separate strings, so a check against one of them does not match the others.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "SharpEsf")]
        SharpEsf,
        [System.Runtime.Serialization.EnumMember(Value = "Ricoh")]
        Ricoh,
        [System.Runtime.Serialization.EnumMember(Value = "RicohSop")]
        RicohSop,
        [System.Runtime.Serialization.EnumMember(Value = "Samsung")]
        Samsung,
        [System.Runtime.Serialization.EnumMember(Value = "Develop")]
        Develop,
        [System.Runtime.Serialization.EnumMember(Value = "Olivetti")]
        Olivetti,
        [System.Runtime.Serialization.EnumMember(Value = "Aurora")]
        Aurora,
        [System.Runtime.Serialization.EnumMember(Value = "FujiXerox")]
        FujiXerox,
        [System.Runtime.Serialization.EnumMember(Value = "FujiXeroxXcp")]
        FujiXeroxXcp,
        [System.Runtime.Serialization.EnumMember(Value = "FujifilmBi")]
        FujifilmBi,
        [System.Runtime.Serialization.EnumMember(Value = "FujifilmBiAip7")]
        FujifilmBiAip7,
        [System.Runtime.Serialization.EnumMember(Value = "Oki")]
        Oki,
        [System.Runtime.Serialization.EnumMember(Value = "Lexmark")]
        Lexmark,
        /// <summary>
        /// The JSON string for this member is all capitals, exactly as the member name is written.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "HP")]
        HP,
        [System.Runtime.Serialization.EnumMember(Value = "Be3D")]
        Be3D,
        [System.Runtime.Serialization.EnumMember(Value = "OkiSxp")]
        OkiSxp,
        [System.Runtime.Serialization.EnumMember(Value = "Brother")]
        Brother
    }
}
