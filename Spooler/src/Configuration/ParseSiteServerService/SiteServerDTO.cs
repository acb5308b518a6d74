/*
 * Maps a site server JSON object whose data sits under "properties".
 */
#nullable enable
using Newtonsoft.Json;

namespace Spooler.Configuration.ParseSiteServerService;

public sealed record SiteServerDTO
{
    [JsonProperty("properties")] public SiteServerPropertiesDTO Properties { get; set; }
}
