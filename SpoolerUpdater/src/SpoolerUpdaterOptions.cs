/*
 * Holds the updater's timing settings, read through IOptionsMonitor.CurrentValue. The defaults are
 * a 15-second retry delay, a 30-second health-check timeout, and one-minute service start, stop
 * and launchctl timeouts.
 */
using System;

namespace SpoolerUpdater;

public class SpoolerUpdaterOptions
{
    public TimeSpan IsSpoolerRunningRetryDelay { get; set; } = TimeSpan.FromSeconds(15);
    public TimeSpan IsSpoolerRunningTimeout { get; set; } = TimeSpan.FromSeconds(30);
    public TimeSpan SpoolerWindowsServiceStartTimeout { get; set; } = TimeSpan.FromMinutes(1);
    public TimeSpan SpoolerWindowsServiceStopTimeout { get; set; } = TimeSpan.FromMinutes(1);
    public TimeSpan MacOSSpoolerLaunchctlTimeout { get; set; } = TimeSpan.FromMinutes(1);
}
