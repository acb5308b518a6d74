/*
 * Names how the spooler runs as an enum serialized by its EnumMember strings. Server is 0 and is
 * the default of an unassigned field.
 */
namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for SpoolerMode.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SpoolerMode
    {
        [EnumMember(Value = "Server")]
        Server,
        [EnumMember(Value = "Cloud")]
        Cloud,
        [EnumMember(Value = "ClientSpooling")]
        ClientSpooling,
        [EnumMember(Value = "ClientNonSpooling")]
        ClientNonSpooling,
        [EnumMember(Value = "Production")]
        Production,
        [EnumMember(Value = "Development")]
        Development,
        [EnumMember(Value = "Simulator")]
        Simulator,
        [EnumMember(Value = "Debug")]
        Debug
    }
}
