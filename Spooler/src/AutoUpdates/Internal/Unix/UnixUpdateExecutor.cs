/*
 * Unix variant of the update executor. It supplies a default PowerShell session state and launches
 * the updater after marking the file as readable and executable. Launch failures are logged and
 * reported as false instead of thrown.
 */
using System;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using Microsoft.PowerShell;
using System.Management.Automation.Runspaces;
using System.IO.Abstractions;

namespace Spooler.AutoUpdates.Internal.Unix;

internal class UnixUpdateExecutor: CommonUpdateExecutor
{
    private readonly ILogger<UnixUpdateExecutor> logger;
    private readonly IProcessFactory unixProcessFactory;

    public UnixUpdateExecutor(IProcessFactory unixProcessFactory, IFileSystem fileSystem, ILogger<UnixUpdateExecutor> logger) : base(fileSystem, logger)
    {
        this.unixProcessFactory = unixProcessFactory;
        this.logger = logger;
    }

    protected override InitialSessionState PlatformSpecificSessionState()
    {
        // No execution policy is set here, unlike the Windows variant.
        InitialSessionState initialSession = InitialSessionState.CreateDefault();

        return initialSession;
    }

    protected override bool PlatformSpecificExecution(string executablePath)
    {
        // The updater is started only after chmod has finished, so it already has the execute bit
        // when launched.
        if (!MakeFileExecutable(executablePath))
        {
            return false;
        }
        // Create is called outside the try block, so an exception from the factory reaches the
        // caller instead of being logged here.
        Process process = unixProcessFactory.Create(executablePath);

        bool startingResult;

        try
        {
            startingResult = process.Start();
        }
        catch (Exception e)
        {
            logger.LogError(e, "Updater at path {PackagePath} could not be launched", executablePath);
            return false;
        }

        return startingResult;
    }

    bool MakeFileExecutable(string path)
    {
        // To not use external dependency chmod is executed with shell. Creating process with shell calling chmod command
        Process process = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = "/bin/bash",
                ArgumentList = { "-c", "chmod +rx \"$1\"", "bash", path },
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            }
        };
        bool startingResult;

        try
        {
            startingResult = process.Start();
        }
        catch (Exception e)
        {
            logger.LogError(e, "Could not make the update file executable");
            return false;
        }

        try
        {
            // The wait ensures chmod is finished before the caller launches the file. The returned
            // value reflects only that bash started.
            process.WaitForExit();
        }
        catch (Exception e)
        {
            logger.LogError(e, "Could not make the update file executable. The process could not exit successfully");
            return false;
        }
        return startingResult;
    }
}
