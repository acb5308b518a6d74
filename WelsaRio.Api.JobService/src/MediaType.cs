/*
 * Names a job's media kind as a two-member enum serialized by its EnumMember strings, with Plain
 * as the default.
 */
namespace WelsaRio.Api.JobService.Models
{
    using System.Runtime;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Defines values for MediaType.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MediaType
    {
        [EnumMember(Value = "Plain")]
        Plain,
        [EnumMember(Value = "NonStandard")]
        NonStandard
    }
}
