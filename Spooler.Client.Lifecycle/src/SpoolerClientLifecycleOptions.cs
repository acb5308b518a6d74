using System;

namespace Spooler.Client.Lifecycle
{
    /// <summary>
    /// Both timeouts are converted to int milliseconds, so they must stay below about 24.8 days.
    /// </summary>
    public class SpoolerClientLifecycleOptions
    {
        public TimeSpan MacOSSignedUserIDsTimeout { get; set; } = TimeSpan.FromSeconds(60);

        public TimeSpan MacOSClientLaunchctlTimeout { get; set; } = TimeSpan.FromSeconds(60);
    }
}
