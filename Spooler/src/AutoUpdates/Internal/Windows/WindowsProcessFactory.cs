/*
 * Builds, but does not start, a Process for an existing file on Windows that runs through the
 * shell with a hidden window; the caller starts the process and owns its disposal.
 */
using System;
using System.Diagnostics;
using System.IO.Abstractions;

namespace Spooler.AutoUpdates.Internal.Windows
{
    internal class WindowsProcessFactory : IProcessFactory
    {
        private readonly IFileSystem fileSystem;

        public WindowsProcessFactory(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public Process Create(string executable)
        {
            if (string.IsNullOrEmpty(executable))
            {
                throw new ArgumentException("Executable cannot be null or empty.", nameof(executable));
            }

            // A missing file throws here, unlike CommonUpdateExecutor.Execute, which reports a
            // missing file as false.
            if (!fileSystem.File.Exists(executable))
            {
                throw new ArgumentException("Provided executable does not exist.", nameof(executable));
            }

            return CreateGenericProcess(executable);
        }

        private static Process CreateGenericProcess(string executablePath)
        {
            // UseShellExecute lets the shell open the file with its associated program, so the
            // file need not be an executable.
            return new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = executablePath,
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                }
            };
        }
    }
}
