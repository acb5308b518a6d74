using Microsoft.Extensions.Logging;

namespace Spooler.Client.Lifecycle
{
    /// <summary>
    /// Used on platforms other than Windows and macOS. It reports success so that callers do not
    /// treat an unsupported host as a failure.
    /// </summary>
    internal class NoopSpoolerClientLifecycleManager : ISpoolerClientLifecycleManager
    {
        private readonly ILogger<NoopSpoolerClientLifecycleManager> logger;

        public NoopSpoolerClientLifecycleManager(ILogger<NoopSpoolerClientLifecycleManager> logger)
        {
            this.logger = logger;
        }

        public bool StartClients(string? versionPath = default)
        {
            logger.LogWarning("Spooler client will not be started because it is not supported in this environment");

            return true;
        }

        public bool StopClients()
        {
            logger.LogWarning("Spooler client will not be stopped because it is not supported in this environment");

            return true;
        }
    }
}
