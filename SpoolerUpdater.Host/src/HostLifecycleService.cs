/*
 * Runs the spooler update once the host has started, sets the process exit code from its result,
 * then asks the host to stop. StartAsync only registers lifetime callbacks and StopAsync has
 * nothing to tear down, so all work happens in the callbacks: the started callback does the
 * update, while the stopping and stopped callbacks just log.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace SpoolerUpdater.Host;

internal class HostLifecycleService : IHostedService
{
    private readonly IHostApplicationLifetime appLifetime;
    private readonly ILogger<HostLifecycleService> logger;
    private readonly ISpoolerUpdateExecutor spoolerUpdateExecutor;

    public HostLifecycleService(
        IHostApplicationLifetime appLifetime,
        ISpoolerUpdateExecutor spoolerUpdateExecutor,
        ILogger<HostLifecycleService> logger)
    {
        this.appLifetime = appLifetime;
        this.spoolerUpdateExecutor = spoolerUpdateExecutor;
        this.logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        appLifetime.ApplicationStarted.Register(OnStarted);
        appLifetime.ApplicationStopping.Register(OnStopping);
        appLifetime.ApplicationStopped.Register(OnStopped);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs as a callback that cannot be awaited, so the host stays up until StopApplication is
    /// called below.
    /// </summary>
    private async void OnStarted()
    {
        logger.LogInformation("Starting spooler updater.");

        var success = await spoolerUpdateExecutor.UpdateSpooler();
        if (success)
        {
            logger.LogInformation("Update process finished.");
            Environment.ExitCode = 0;
        }
        else
        {
            logger.LogError("Update process failed, see above log for more information.");
            Environment.ExitCode = -1; 
        }

        // Called after the exit code is set, so the result is recorded by the time RunAsync
        // returns in Main.
        appLifetime.StopApplication();
    }

    private void OnStopping()
    {
        logger.LogInformation("Stopping spooler updater.");
    }

    private void OnStopped()
    {
        logger.LogInformation("Spooler updater stopped.");
    }
}
