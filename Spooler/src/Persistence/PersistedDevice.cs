/*
 * Defines the stored form of a device and maps it to and from the Device API model by copying the
 * same six properties.
 */
using WelsaRio.Api.JobService.Models;

namespace Spooler.Persistence;

public record PersistedDevice
{
    public long Id { get; set; }

    public string? PrintingEndpoint { get; set; }

    public string? Name { get; set; }

    public string? Location { get; set; }

    public string? JobEncoding { get; set; }

    public DeviceVendor? Vendor { get; set; }
}

public static class PersistedDeviceExtensions
{
    /// <summary>
    /// Both mappings copy the fields one by one, so a property added to the record must be added to
    /// each mapping or it is lost in the round trip.
    /// </summary>
    public static PersistedDevice ToPersistedDevice(this Device device) => new()
    {
        Id = device.Id,
        PrintingEndpoint = device.PrintingEndpoint,
        Name = device.Name,
        Location = device.Location,
        JobEncoding = device.JobEncoding,
        Vendor = device.Vendor
    };

    public static Device ToDevice(this PersistedDevice device) => new()
    {
        Id = device.Id,
        PrintingEndpoint = device.PrintingEndpoint,
        Name = device.Name,
        Location = device.Location,
        JobEncoding = device.JobEncoding,
        Vendor = device.Vendor
    };
}
