/*
 * Starts and stops the spooler on macOS by running launchctl bootstrap or bootout in the system
 * domain against the spooler's launch daemon plist. The timeout is read from current options on
 * each call, and both methods return whatever OSXProcessHelper reports.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Spooler.Client.Lifecycle.OSX;

namespace SpoolerUpdater.SpoolerLifecycle.OSX
{
	internal class OSXSpoolerManager: ISpoolerManager
	{
		private readonly ILogger<OSXSpoolerManager> logger;
		private readonly IOptionsMonitor<SpoolerUpdaterOptions> spoolerUpdaterOptions;
		private readonly string SpoolerPlistPath = "/Library/LaunchDaemons/com.torletec.welsario.spooler.plist";

		public OSXSpoolerManager(IOptionsMonitor<SpoolerUpdaterOptions> spoolerUpdaterOptions, ILogger<OSXSpoolerManager> logger)
		{
			this.spoolerUpdaterOptions = spoolerUpdaterOptions;
			this.logger = logger;
		}

		public bool StartSpooler() => OSXProcessHelper.StartLaunchctlProcess(logger, "bootstrap", "system", SpoolerPlistPath, spoolerUpdaterOptions.CurrentValue.MacOSSpoolerLaunchctlTimeout);

		public bool StopSpooler() => OSXProcessHelper.StartLaunchctlProcess(logger, "bootout", "system", SpoolerPlistPath, spoolerUpdaterOptions.CurrentValue.MacOSSpoolerLaunchctlTimeout);
	}
}
