/*
 * Waits for a burst of configuration reloads to settle. The options monitor calls
 * OnConfigurationChange on every reload, which stamps the time. WaitUntilNoMoreChanges polls that
 * stamp until no reload has happened for MaxTimeBetweenReloads, or gives up after Timeout if none
 * was seen at all. The timestamp is the only state the change callback and the waiting loop share.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace SpoolerUpdater.Configuration
{
	public record ConfigurationReloadOptions
	{
		/// <summary>
		/// How often to check whether changes in the configuration were applied
		/// </summary>
		public TimeSpan TimeBetweenChecks { get; set; } = TimeSpan.FromMilliseconds(100);
		/// <summary>
		/// Maximum time between configuration reloads, after which we consider the change done.
		/// </summary>
		public TimeSpan MaxTimeBetweenReloads { get; set; } = TimeSpan.FromSeconds(5);
		/// <summary>
		/// If no configuration change is seen at all, the timeout will end the reload waiting.
		/// </summary>
		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);
	}

	public class ConfigurationReload: IConfigurationReload
	{
		private readonly ILogger<ConfigurationReload> logger;
		private readonly IOptionsMonitor<ConfigurationReloadOptions> options;
		/// <summary>
		/// This is null until the first reload is reported and is never cleared, so a reload seen
		/// before a wait counts toward that wait.
		/// </summary>
		private DateTimeOffset? optionsChangedTimestamp;

		public ConfigurationReload(IOptionsMonitor<ConfigurationReloadOptions> options, ILogger<ConfigurationReload> logger)
		{
			this.logger = logger;
			this.options = options;
			this.options.OnChange(OnConfigurationChange);
		}

		private ConfigurationReloadOptions Configuration => options.CurrentValue;

		public async Task WaitUntilNoMoreChanges()
		{
			logger.LogInformation("Waiting until configuration in the new version folder changes");
			var waitStartTime = DateTimeOffset.UtcNow;
			var currentTime = waitStartTime;
			TimeSpan timeSinceLastConfigurationChange;
			do
			{
				// With no reload seen, the stamp falls back to the current time and the result is
				// zero, which keeps the loop running and marks the timeout case below. With the
				// defaults of 100 ms checks and a 5 s gap, a reload stamped at 2 s ends the wait
				// at about 7 s.
				timeSinceLastConfigurationChange = currentTime - (optionsChangedTimestamp ?? currentTime);

				var timeSinceStart = currentTime - waitStartTime;
				// The timeout applies only while no reload has been seen, so with the default 10 s
				// a wait with no reloads ends just after 10 s. Once a reload is stamped, the wait
				// ends only after a quiet gap.
				if(timeSinceLastConfigurationChange.TotalSeconds == 0 && timeSinceStart > Configuration.Timeout)
				{
					logger.LogInformation("Will not wait for further configuration changes, because the {TimeoutSeconds}s timeout has been reached", Configuration.Timeout.TotalSeconds);
					break;
				}

				// Options are re-read on each pass, so a reload can change the poll interval and
				// limits in the middle of a wait.
				await Task.Delay(Configuration.TimeBetweenChecks);
				currentTime = DateTimeOffset.UtcNow;
			} while (timeSinceLastConfigurationChange < Configuration.MaxTimeBetweenReloads);
		}

		protected void OnConfigurationChange(ConfigurationReloadOptions newOptions)
		{
			logger.LogInformation("Configuration changed");
			optionsChangedTimestamp = DateTimeOffset.UtcNow;
		}
	}
}
