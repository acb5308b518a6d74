/*
 * Runs the spooler client lifecycle alongside the host: starting the host starts the clients and
 * stopping it stops them.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;
using Spooler.Client.Lifecycle;

namespace Spooler.Client;

internal class SpoolerClientLifecycleHostedService : IHostedService
{
    private readonly ILogger<SpoolerClientLifecycleHostedService> logger;
    private readonly ISpoolerClientLifecycleManager spoolerClientLifecycleManager;

    public SpoolerClientLifecycleHostedService(ISpoolerClientLifecycleManager spoolerClientLifecycleManager,
        ILogger<SpoolerClientLifecycleHostedService> logger)
    {
        this.spoolerClientLifecycleManager = spoolerClientLifecycleManager;
        this.logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // StartClients runs synchronously and the method then returns an already completed task.
        // Its exceptions are logged and swallowed, so a failure there does not abort host startup.
        try
        {
            spoolerClientLifecycleManager.StartClients(null);
        }
        catch (System.Exception exception)
        {
            logger.LogError(exception, "An exception has occurred during starting of spooler clients.");
        }

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Stopping follows the same rule: exceptions are logged, not rethrown, so host shutdown
        // carries on.
        try
        {
            spoolerClientLifecycleManager.StopClients();
        }
        catch (System.Exception exception)
        {
            logger.LogError(exception, "An exception has occurred during stopping of spooler clients.");
        }

        return Task.CompletedTask;
    }
}
