using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Spooler.Client.Lifecycle.OSX
{
    internal class OSXSpoolerClientLifecycleManager : ISpoolerClientLifecycleManager
    {
        private readonly ILogger<OSXSpoolerClientLifecycleManager> logger;
        private readonly IOptionsMonitor<SpoolerClientLifecycleOptions> spoolerClientLifecycleOptions;
        /// <summary>
        /// Fixed path of the system-wide launch agent that is bootstrapped or booted out in each
        /// user's gui domain.
        /// </summary>
        private readonly string ClientPlistPath = "/Library/LaunchAgents/com.torletec.welsario.client.plist";

        public OSXSpoolerClientLifecycleManager(
            IOptionsMonitor<SpoolerClientLifecycleOptions> spoolerClientLifecycleOptions,
            ILogger<OSXSpoolerClientLifecycleManager> logger)
        {
            this.spoolerClientLifecycleOptions = spoolerClientLifecycleOptions;
            this.logger = logger;
        }

        /// <summary>
        /// versionPath is ignored on macOS, because the plist decides which binary launchd starts.
        /// </summary>
        public bool StartClients(string? versionPath = default)
        {
            var loggedInUserIDs = GetCurrentlySignedInUserIds()
                .ToList();

            logger.LogInformation("Starting clients for {NumberOfLoggedInUsers} users", loggedInUserIDs.Count);
            // The results are collected before All runs, so every user is processed even after a
            // launchctl failure.
            return loggedInUserIDs
                .Select(userId => OSXProcessHelper.StartLaunchctlProcess(logger, "bootstrap", $"gui/{userId}", ClientPlistPath, spoolerClientLifecycleOptions.CurrentValue.MacOSClientLaunchctlTimeout))
                .ToList()
                .All(success => success);
        }

        public bool StopClients()
        {
            var loggedInUserIDs = GetCurrentlySignedInUserIds()
                .ToList();

            logger.LogInformation("Stopping clients for {NumberOfLoggedInUsers} users", loggedInUserIDs.Count);
            // As in StartClients, a failed bootout does not stop the loop, so every user's agent
            // is booted out.
            return loggedInUserIDs
                .Select(userId => OSXProcessHelper.StartLaunchctlProcess(logger, "bootout", $"gui/{userId}", ClientPlistPath, spoolerClientLifecycleOptions.CurrentValue.MacOSClientLaunchctlTimeout))
                .ToList()
                .All(success => success);
        }

        /// <summary>
        /// Returns one uid per running loginwindow process. Each such process marks a signed-in GUI
        /// user, and the uid forms the "gui/&lt;uid&gt;" launchctl domain.
        /// </summary>
        private IEnumerable<string> GetCurrentlySignedInUserIds()
        {
#pragma warning disable SA1118
            // The bracket in '[l]oginwindow.app' stops grep from matching its own command line, so
            // grep's own uid never appears in the output.
            var command = "ps -axo uid,args | grep -i '[l]oginwindow.app' | awk '{print $1}'";

            var processInfo = OSXProcessHelper.CreateSudoProcessStartInfo(command);
            processInfo.RedirectStandardOutput = true;

#pragma warning restore SA1118

            var process = new Process { StartInfo = processInfo };

            if (!process.Start())
            {
                logger.LogError($"`{command}` could not be started.");
                return Enumerable.Empty<string>();
            }

            // The output is read only after the wait. If the child fills the pipe buffer before
            // exiting, the wait can run until the timeout.
            if (!process.WaitForExit((int)spoolerClientLifecycleOptions.CurrentValue.MacOSSignedUserIDsTimeout.TotalMilliseconds))
            {
                logger.LogError($"`{command}` did not exit within the timeout.");
                return Enumerable.Empty<string>();
            }

            if (process.ExitCode != 0)
            {
                logger.LogError($"`{command}` ended with exit code {process.ExitCode}");
                return Enumerable.Empty<string>();
            }

            // Empty lines, such as the trailing newline, are dropped. Duplicate uids are not
            // removed.
            return process.StandardOutput.ReadToEnd().Split('\n').Where(line => !string.IsNullOrEmpty(line));
        }
    }
}
