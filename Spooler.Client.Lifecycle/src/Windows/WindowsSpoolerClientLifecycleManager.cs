using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Spooler.Options;

namespace Spooler.Client.Lifecycle.Windows
{
    internal class WindowsSpoolerClientLifecycleManager : ISpoolerClientLifecycleManager
    {
        private readonly ILogger<WindowsSpoolerClientLifecycleManager> logger;
        private readonly IOptionsMonitor<SpoolerOptions> spoolerOptions;
        private readonly IWindowsProcessLauncher windowsProcessLauncher;
        private readonly IFileSystem fileSystem;

        public WindowsSpoolerClientLifecycleManager(
            IWindowsProcessLauncher windowsProcessLauncher,
            IOptionsMonitor<SpoolerOptions> spoolerOptions,
            IFileSystem fileSystem,
            ILogger<WindowsSpoolerClientLifecycleManager> logger)
        {
            this.windowsProcessLauncher = windowsProcessLauncher;
            this.spoolerOptions = spoolerOptions;
            this.logger = logger;
            this.fileSystem = fileSystem;
        }

        private SpoolerOptions SpoolerOptions => spoolerOptions.CurrentValue;

        /// <summary>
        /// Used both as the client's folder and executable name and as the process name searched
        /// for when stopping clients. All of these follow the branding setting.
        /// </summary>
        private string ClientName => $"{SpoolerOptions.Branding.ToFriendlyName()} Client";

        /// <summary>
        /// Starts clients for all users (who still hasn't been logged out from Windows).
        /// </summary>
        public bool StartClients(string? versionPath = default)
        {
            bool allClientsStarted = true;
            logger.LogInformation("Spooler mode: {SpoolerMode}", SpoolerOptions.Mode);

            // In server mode no desktop clients are started, and the result is success.
            if (SpoolerOptions.Mode.IsServer())
            {
                logger.LogInformation("Will not start clients because spooler is not in client mode");
                return allClientsStarted;
            }

            var clientPath = GetClientPath(versionPath);
            logger.LogDebug("Using client with path {ClientPath}", clientPath);

            foreach (var userSession in windowsProcessLauncher.GetInteractiveSessions())
            {
                logger.LogDebug("Launching client for user {Username}", userSession.Username);
                // The path is not checked for existence here. A missing file shows up as a launch
                // failure for each session.
                if (windowsProcessLauncher.TryLaunchProcessInInteractiveSession(userSession, clientPath!))
                {
                    logger.LogDebug("The client for user {Username} has been launched", userSession.Username);
                }
                else
                {
                    allClientsStarted = false;
                    logger.LogError("The client for user {Username} has not been launched", userSession.Username);
                }
            }

            return allClientsStarted;
        }

        /// <summary>
        /// Stops clients for all users (who still hasn't been logged out from Windows).
        /// </summary>
        public bool StopClients()
        {
            bool allClientsStopped = true;
            // Mode is not checked here, so stopping runs even in server mode and simply finds no
            // client processes.
            foreach (var userSession in windowsProcessLauncher.GetInteractiveSessions())
            {
                logger.LogDebug("Stopping client for user {Username}", userSession.Username);

                foreach (var clientId in windowsProcessLauncher.GetRunningProcessIdsInSession(userSession, ClientName))
                {
                    if (windowsProcessLauncher.StopProcess(clientId))
                    {
                        logger.LogDebug("The client with id {ClientId} for user {Username} has been stopped", clientId, userSession.Username);
                    }
                    else
                    {
                        allClientsStopped = false;
                        logger.LogError("The client with id {ClientId} for user {Username} has not been stopped", clientId, userSession.Username);
                    }
                }
            }

            return allClientsStopped;
        }

        /// <summary>
        /// When versionPath is given the result is
        /// "&lt;versionPath&gt;/&lt;ClientName&gt;/&lt;ClientName&gt;.exe". Otherwise the relative
        /// path resolves against the current working directory.
        /// </summary>
        private string GetClientPath(string? versionPath)
        {
            string path;
            var currentClientPath = fileSystem.Path.Combine(ClientName, $"{ClientName}.exe");

            if (!string.IsNullOrWhiteSpace(versionPath))
            {
                path = fileSystem.Path.GetFullPath(versionPath);
                path = fileSystem.Path.Combine(path, currentClientPath);
            }
            else
            {
                path = fileSystem.Path.GetFullPath(currentClientPath);
            }

            return path;
        }
    }
}
