/*
 * Gives the state of a print job as an enum that Newtonsoft.Json writes and reads by the
 * EnumMember strings.
 */
namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for PrintStatus.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PrintStatus
    {
        /// <summary>
        /// NotStarted is 0, so a status that was never set reads as this value.
        /// </summary>
        [EnumMember(Value = "NotStarted")]
        NotStarted,
        [EnumMember(Value = "Started")]
        Started,
        [EnumMember(Value = "Succeeded")]
        Succeeded,
        /// <summary>
        /// Failed, PageCounterFailed and PrintFailed are three distinct values, so a check for one
        /// of them does not catch the others.
        /// </summary>
        [EnumMember(Value = "Failed")]
        Failed,
        [EnumMember(Value = "Cancelled")]
        Cancelled,
        [EnumMember(Value = "SpoolerNotAvailable")]
        SpoolerNotAvailable,
        [EnumMember(Value = "JobNotFound")]
        JobNotFound,
        [EnumMember(Value = "Processing")]
        Processing,
        [EnumMember(Value = "Printed")]
        Printed,
        [EnumMember(Value = "PageCounterFailed")]
        PageCounterFailed,
        [EnumMember(Value = "PrintFailed")]
        PrintFailed
    }
}
