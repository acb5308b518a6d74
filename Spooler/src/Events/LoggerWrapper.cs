/*
 * Exposes plain-string logging methods over an ILogger, each forwarding its message unchanged at
 * the matching level. PowerShellEventEngine hands an instance to event scripts as their $logger
 * variable.
 */
namespace Spooler.Events;

using Microsoft.Extensions.Logging;

internal class LoggerWrapper
{
    private readonly ILogger logger;

    public LoggerWrapper(ILogger logger)
    {
        this.logger = logger;
    }

    public void LogInformation(string message)
    {
        logger.LogInformation(message);
    }

    public void LogError(string message)
    {
        logger.LogError(message);
    }

    public void LogTrace(string message)
    {
        logger.LogTrace(message);
    }

    public void LogDebug(string message)
    {
        logger.LogDebug(message);
    }

    public void LogCritical(string message)
    {
        logger.LogCritical(message);
    }

    public void LogWarning(string message)
    {
        logger.LogWarning(message);
    }
}
