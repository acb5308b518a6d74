/*
 * Background loop that, on each timer tick, resolves the device synchronizer from a fresh
 * dependency-injection scope and runs it, logging failures instead of stopping. The interval is
 * read once when the loop starts, so later changes to the option take effect only after a restart.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Spooler.Options;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.Emergency
{
    /// <summary>
    /// Issues the <see cref="IRecentDevicesSynchronizer.SynchronizeDevices(CancellationToken)"/> command on a periodic timer according to the <see cref="SpoolerOptions.OfflinePrintAvailableServersideDevicesRefreshInterval"/>.
    /// </summary>
    public class RecentDevicesSyncTimer : BackgroundService
    {
        private readonly ILogger<RecentDevicesSyncTimer> logger;
        private readonly IServiceProvider services;
        private readonly IOptions<SpoolerOptions> spoolerOptions;

        public RecentDevicesSyncTimer(IServiceProvider services, ILogger<RecentDevicesSyncTimer> logger, IOptions<SpoolerOptions> spoolerOptions)
        {
            this.services = services;
            this.logger = logger;
            this.spoolerOptions = spoolerOptions;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The setting is in minutes and is clamped to at least one. Example: 0 or -5 gives 1
            // minute, and 15 gives 15 minutes.
            var interval = TimeSpan.FromMinutes(Math.Max(1, spoolerOptions.Value.OfflinePrintAvailableServersideDevicesRefreshInterval));

            logger.LogInformation("Starting periodic timer for recent devices sync with interval {Interval}", interval);

            using var timer = new PeriodicTimer(interval);

            // The first sync runs after one full interval, not at startup. Cancelling
            // stoppingToken makes the wait throw OperationCanceledException, which leaves
            // ExecuteAsync.
            while (await timer.WaitForNextTickAsync(stoppingToken))
            {
                try
                {
                    // A new scope for each tick gives the synchronizer and its scoped dependencies
                    // a fresh lifetime, and they are disposed at the end of the iteration.
                    using var scope = services.CreateScope();

                    var syncer = scope.ServiceProvider.GetRequiredService<IRecentDevicesSynchronizer>();

                    await syncer.SynchronizeDevices(stoppingToken);
                }
                catch (Exception e) when (e is not OperationCanceledException oce || oce.CancellationToken != stoppingToken)
                {
                    // Only cancellation from stoppingToken escapes and ends the loop. Any other
                    // exception, including cancellation from a different token, is logged and the
                    // loop waits for the next tick.
                    logger.LogWarning(e, "Failed to synchronize recent devices. This is a bug and should not happen");
                }
            }
        }
    }
}
