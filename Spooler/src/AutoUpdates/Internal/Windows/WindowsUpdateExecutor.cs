/*
 * Windows variant of the update executor. It runs PowerShell with the execution policy bypassed
 * and starts the updater process produced by the injected factory. A failure to launch is logged
 * and returned as false.
 */
using System;
using System.IO.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.PowerShell;
using System.Management.Automation.Runspaces;

namespace Spooler.AutoUpdates.Internal.Windows;

internal class WindowsUpdateExecutor : CommonUpdateExecutor
{
    private readonly ILogger<WindowsUpdateExecutor> logger;
    private readonly IProcessFactory windowsProcessFactory;

    public WindowsUpdateExecutor(IProcessFactory windowsProcessFactory, IFileSystem fileSystem, ILogger<WindowsUpdateExecutor> logger) : base(fileSystem, logger)
    {
        this.windowsProcessFactory = windowsProcessFactory;
        this.logger = logger;
    }

    protected override InitialSessionState PlatformSpecificSessionState()
    {
        InitialSessionState initialSession = InitialSessionState.CreateDefault();
        // Bypass lets scripts run without being blocked by the machine's execution policy.
        initialSession.ExecutionPolicy = ExecutionPolicy.Bypass;

        return initialSession;
    }

    protected override bool PlatformSpecificExecution(string executablePath)
    {
        // Outside the try block, so exceptions from the factory propagate to the caller.
        var process = windowsProcessFactory.Create(executablePath);

        try
        {
            // Exceptions from Start, such as a file that cannot be executed, are caught below and
            // turned into false.
            return process.Start();
        }
        catch (Exception e)
        {
            logger.LogError(e, "Updater at path {PackagePath} could not be launched", executablePath);
            return false;
        }
    }
}
