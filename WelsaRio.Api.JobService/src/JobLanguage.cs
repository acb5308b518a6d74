/*
 * Names the language or format of a job's data as an enum that Newtonsoft.Json writes and reads by
 * the EnumMember strings. Numbers follow declaration order from 0, so the integer of every member
 * depends on how many are declared before it.
 */
namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for JobLanguage.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum JobLanguage
    {
        /// <summary>
        /// There is no Unset member here: the first member is 0, so a JobLanguage that was never
        /// assigned reads as this language, not as Other.
        /// </summary>
        [EnumMember(Value = "Pjl")]
        Pjl,
        [EnumMember(Value = "Pcl")]
        Pcl,
        [EnumMember(Value = "PclXl")]
        PclXl,
        [EnumMember(Value = "HpGl")]
        HpGl,
        [EnumMember(Value = "Emf")]
        Emf,
        [EnumMember(Value = "PostScript")]
        PostScript,
        [EnumMember(Value = "Pdf")]
        Pdf,
        [EnumMember(Value = "Prescribe")]
        Prescribe,
        [EnumMember(Value = "Rtl")]
        Rtl,
        [EnumMember(Value = "Pcl3Gui")]
        Pcl3Gui,
        [EnumMember(Value = "PclXlVu")]
        PclXlVu,
        [EnumMember(Value = "HiperC")]
        HiperC,
        [EnumMember(Value = "Qpdl")]
        Qpdl,
        [EnumMember(Value = "Escp")]
        Escp,
        [EnumMember(Value = "Rpcs")]
        Rpcs,
        [EnumMember(Value = "Cpca")]
        Cpca,
        [EnumMember(Value = "Zimf")]
        Zimf,
        [EnumMember(Value = "Xps")]
        Xps,
        [EnumMember(Value = "Tiff")]
        Tiff,
        [EnumMember(Value = "Cgm")]
        Cgm,
        [EnumMember(Value = "OceJob")]
        OceJob,
        [EnumMember(Value = "Rpdl")]
        Rpdl,
        [EnumMember(Value = "Splc")]
        Splc,
        [EnumMember(Value = "ZjStream")]
        ZjStream,
        [EnumMember(Value = "Xpif")]
        Xpif,
        [EnumMember(Value = "Jdf")]
        Jdf,
        [EnumMember(Value = "Spl")]
        Spl,
        [EnumMember(Value = "Ejl")]
        Ejl,
        /// <summary>
        /// Other is the catch-all the service can send; the spooler's own languages follow it, so
        /// its numeric value moves only if members are inserted before it.
        /// </summary>
        [EnumMember(Value = "Other")]
        Other,
        /// <summary>
        /// These members sit after Other, so adding new ones at the end keeps every earlier number,
        /// Other's included, where it was.
        /// </summary>
        [EnumMember(Value = "Pcl3")]
        Pcl3,
        [EnumMember(Value = "Xcpt")]
        Xcpt,
        [EnumMember(Value = "MakoPcl")]
        MakoPcl,
        [EnumMember(Value = "GenericText")]
        GenericText,
        [EnumMember(Value = "LavaFlow")]
        LavaFlow
    }
}
