// Stand-in for the operating system's service manager (Windows' service control manager, macOS'
// launchd) that owns the spooler service: it starts "<versions>/latest/Spooler.Host" in that
// folder and records its process id in "<versions>/spooler.pid"; stopping ends the recorded
// process, with SIGTERM first and a kill after the timeout.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Logging;
using SpoolerUpdater.SpoolerLifecycle;
using SpoolerUpdater.Update;

namespace SpoolerUpdater.StandIns
{
    public class ServiceManagerStandIn : ISpoolerManager
    {
        private const string spoolerExecutable = "Spooler.Host";
        private static readonly TimeSpan stopTimeout = TimeSpan.FromSeconds(30);

        private readonly ILogger<ServiceManagerStandIn> logger;
        private readonly IVersionPathResolver versionPathResolver;

        public ServiceManagerStandIn(IVersionPathResolver versionPathResolver, ILogger<ServiceManagerStandIn> logger)
        {
            this.versionPathResolver = versionPathResolver;
            this.logger = logger;
        }

        private string PidFile => Path.Combine(versionPathResolver.ResolvePathToVersionsDirectory() ?? ".", "spooler.pid");

        public bool StartSpooler()
        {
            var folder = Path.Combine(versionPathResolver.ResolvePathToVersionsDirectory() ?? ".", "latest");
            var executable = Path.Combine(folder, spoolerExecutable);
            if (!File.Exists(executable))
            {
                logger.LogError("The spooler executable {Executable} does not exist.", executable);
                return false;
            }

            var process = Process.Start(new ProcessStartInfo(executable)
            {
                WorkingDirectory = new DirectoryInfo(folder).ResolveLinkTarget(true)?.FullName ?? folder,
                UseShellExecute = false
            });
            File.WriteAllText(PidFile, process!.Id.ToString());
            logger.LogInformation("Started {Executable} as process {ProcessId}.", executable, process.Id);
            return true;
        }

        public bool StopSpooler()
        {
            if (!File.Exists(PidFile) || !int.TryParse(File.ReadAllText(PidFile).Trim(), out var pid))
            {
                logger.LogWarning("No spooler process is recorded in {PidFile}.", PidFile);
                return false;
            }

            File.Delete(PidFile);
            try
            {
                using var process = Process.GetProcessById(pid);
                Process.Start("kill", pid.ToString())!.WaitForExit();
                if (!process.WaitForExit(stopTimeout))
                {
                    process.Kill();
                    process.WaitForExit();
                }

                return true;
            }
            catch (Exception e)
            {
                logger.LogWarning(e, "The spooler process {ProcessId} could not be stopped.", pid);
                return false;
            }
        }
    }
}
