/*
 * Links a username to a device, with the time it was last used.
 */
using System;

namespace Spooler.Persistence;

public class PersistedRecentDevice
{
    public string Username { get; set; }

    public PersistedDevice Device { get; set; }

    public long DeviceId { get; set; }

    public DateTime Timestamp { get; set; }
}
