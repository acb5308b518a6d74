using System;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Spooler.Client.Lifecycle.OSX
{
    public static class OSXProcessHelper
    {
        public static bool StartLaunchctlProcess(ILogger logger, string subcommand, string domain, string plist, TimeSpan launchTimeout)
        {
            // This string is only used in log messages. The process itself receives each part
            // through ArgumentList, so no shell quoting is applied.
            var fullCommand = $"launchctl {subcommand} {domain} {plist}";
            var processInfo = new ProcessStartInfo
            {
                FileName = "sudo",
                UseShellExecute = false,
            };
            processInfo.ArgumentList.Add("launchctl");
            processInfo.ArgumentList.Add(subcommand);
            processInfo.ArgumentList.Add(domain);
            processInfo.ArgumentList.Add(plist);
            var process = new Process { StartInfo = processInfo };

            if (!process.Start())
            {
                logger.LogError($"`launchctl {fullCommand}` could not be started.");
                return false;
            }

            // WaitForExit returns false on timeout. ExitCode is only read once the process has
            // exited, since reading it from a process that is still running throws
            // InvalidOperationException.
            if (!process.WaitForExit((int)launchTimeout.TotalMilliseconds))
            {
                logger.LogError($"`{fullCommand}` did not exit within {launchTimeout}.");
                return false;
            }

            if (process.ExitCode != 0)
            {
                logger.LogError($"`{fullCommand}` ended with exit code {process.ExitCode}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The command is wrapped in double quotes inside a bash -c string. Any double quote or
        /// shell metacharacter in it is interpreted by bash.
        /// </summary>
        public static ProcessStartInfo CreateSudoProcessStartInfo(string command)
        {
            return new ProcessStartInfo
            {
                FileName = "/bin/bash",
                UseShellExecute = false,
                Arguments = "-c \"sudo " + command + "\"",
            };
        }
    }
}
