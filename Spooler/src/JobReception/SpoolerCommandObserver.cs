/*
 * Subscribes to spooler commands and only logs them: each command at debug level and subscription
 * errors at error level. Completion of the subscription does nothing.
 */
using Microsoft.Extensions.Logging;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobReception;

public class SpoolerCommandObserver : IObserver<Command>
{
    private readonly ILogger<SpoolerCommandObserver> logger;

    public SpoolerCommandObserver(ILogger<SpoolerCommandObserver> logger)
    {
        this.logger = logger;
    }

    public void OnCompleted()
    {
    }

    public void OnError(Exception error)
    {
        logger.LogError(error, "Encountered error on spooler commands subscription.");
    }

    public void OnNext(Command value)
    {
        logger.LogDebug("Called OnNext with command {@Command}", value);
    }
}
