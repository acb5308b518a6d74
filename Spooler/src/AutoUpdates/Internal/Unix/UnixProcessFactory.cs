/*
 * Creates an unstarted Process for a given executable after checking that the path is non-empty
 * and exists. The check goes through IFileSystem, so it can be run against a substitute file
 * system.
 */
using System;
using System.IO.Abstractions;
using System.Diagnostics;

namespace Spooler.AutoUpdates.Internal.Unix;

internal class UnixProcessFactory : IProcessFactory
{
    private readonly IFileSystem fileSystem;

    public UnixProcessFactory(IFileSystem fileSystem)
    {
        this.fileSystem = fileSystem;
    }


    public Process Create(string executable)
    {
        if (string.IsNullOrEmpty(executable))
        {
            throw new ArgumentException("Executable cannot be null or empty.", nameof(executable));
        }

        if (!fileSystem.File.Exists(executable))
        {
            throw new ArgumentException("Provided executable does not exist.", nameof(executable));
        }

        // The caller is responsible for starting and disposing the returned process.
        return new Process
        {
            StartInfo = new ProcessStartInfo { FileName = executable, UseShellExecute = false }
        };
    }
}
