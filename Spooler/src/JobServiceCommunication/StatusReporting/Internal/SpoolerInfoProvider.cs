/*
 * Gathers what the spooler reports about itself to the job service: a status snapshot with the
 * stored job IDs, and a details record with its ID and machine name. Platform, entry-assembly
 * version and machine name are fixed once in the constructor, while mode and ID are read from the
 * options monitor on every call, so option changes show up in the next report. Mode values pass
 * through AutoMapper, and the architecture is worked out on each call, on macOS by running sysctl.
 */
using AutoMapper;
using Microsoft.Extensions.Options;
using WelsaRio.Api.JobService.Models;
using Spooler.JobReception.Store;
using Spooler.Options;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using JobService = WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.StatusReporting.Internal
{
    /// <summary>
    /// Manages info about local spooler.
    /// </summary>
    internal class SpoolerInfoProvider : ISpoolerInfoProvider
    {
        private readonly IJobStore jobStore;
        private readonly IMapper mapper;
        private readonly string name;
        private readonly Platform platform;
        private readonly IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor;
        private readonly string version;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpoolerInfoProvider"/> class.
        /// </summary>
        /// <param name="jobStore">The job store.</param>
        /// <param name="mapper">The mapper.</param>
        /// <param name="spoolerOptionsMonitor">The Spooler's options.</param>
        public SpoolerInfoProvider(
            IJobStore jobStore,
            IMapper mapper,
            IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor
            )
        {
            this.jobStore = jobStore;
            this.mapper = mapper;
            this.spoolerOptionsMonitor = spoolerOptionsMonitor;
            // Computed once, since the OS cannot change while the process runs.
            this.platform = GetCurrentPlatform();
            // Version of the entry assembly rather than of this library, rendered in its four-part
            // form such as 2.4.0.0.
            this.version = Assembly.GetEntryAssembly()
                .GetName()
                .Version.ToString();
            this.name = Environment.MachineName;
        }

        /// <inheritdoc/>
        public async Task<SpoolerStatus> RetrieveCurrentStatus(CancellationToken cancellationToken)
        {
            // Materialised once so the status carries a fixed list rather than a lazy sequence
            // that would read the store again.
            var jobIds = (await jobStore.GetAllJobIds(cancellationToken)).ToList();

            return new SpoolerStatus()
            {
                JobIds = jobIds,
                Version = version,
                Platform = platform,
                Mode = mapper.Map<JobService.SpoolerMode>(spoolerOptionsMonitor.CurrentValue.Mode),
                Architecture = RetrievePlatformArchitecture()
            };
        }

        /// <inheritdoc/>
        public SpoolerDetails RetrieveDetails()
        {
            return new SpoolerDetails()
            {
                Id = spoolerOptionsMonitor.CurrentValue.Guid,
                Mode = mapper.Map<JobService.SpoolerMode>(spoolerOptionsMonitor.CurrentValue.Mode),
                Name = name,
                Version = version,
                Platform = platform,
                Architecture = RetrievePlatformArchitecture(),
            };
        }

        /// <summary>
        /// Retrieve the platform's architecture.
        /// </summary>
        /// <returns>The platform's architecture.</returns>
        public PlatformArchitecture? RetrievePlatformArchitecture()
        {
            // macOS is handled apart because the answer depends on IsArmMacOs: true gives Arm64,
            // false gives X64.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return IsArmMacOs() ? PlatformArchitecture.Arm64 : PlatformArchitecture.X64;
            }

            // Outside macOS the OS architecture is taken as is: 64-bit x86 and Arm map directly,
            // while 32-bit x86, 32-bit Arm and any other value give null, so Windows on x86
            // reports no architecture.
            return RuntimeInformation.OSArchitecture switch
            {
                Architecture.X64 => PlatformArchitecture.X64,
                Architecture.Arm64 => PlatformArchitecture.Arm64,
                Architecture.X86 => null,
                Architecture.Arm => null,
                _ => null
            };
        }

        private static bool IsArmMacOs()
        {
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "sysctl",
                    ArgumentList = { "-n", "sysctl.proc_translated" },
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            try
            {
                process.Start();
                // Waits at most five seconds; if sysctl is still running, HasExited is false and
                // only the OS architecture check below decides.
                process.WaitForExit(5000);
            }
            catch
            {
                // If sysctl cannot be started, the result is false without the OS architecture
                // check, so the caller reports X64.
                return false;
            }

            // The printed value is 1 only for a process translated on Arm hardware; a native Arm
            // process prints 0, so the OS architecture is checked as well.
            return (process.HasExited && process.ExitCode == 0
                    && process.StandardOutput.ReadToEnd().Trim() == "1")
                || RuntimeInformation.OSArchitecture == Architecture.Arm64;
        }

        private static Platform GetCurrentPlatform()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return Platform.Windows;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return Platform.Mac;
            }

            // Any OS that is neither Windows nor macOS, not only Linux, is reported as Linux.
            return Platform.Linux;
        }
    }
}
