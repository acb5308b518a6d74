/*
 * Holds a site server's device address and device name, read from their camelCase JSON keys.
 */
#nullable enable
using Newtonsoft.Json;

namespace Spooler.Configuration.ParseSiteServerService;

public sealed record SiteServerPropertiesDTO
{
    [JsonProperty("deviceAddress")] public string DeviceAddress { get; set; }

    [JsonProperty("deviceName")] public string DeviceName { get; set; }
}
