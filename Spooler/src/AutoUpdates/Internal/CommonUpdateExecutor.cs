/*
 * Runs an extracted update file: PowerShell scripts run in-process through a runspace, and any
 * other file is handed to the platform subclass. Subclasses supply both the session state for the
 * runspace and the path for non-script execution.
 */
using System;
using System.IO.Abstractions;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Extensions.Logging;

namespace Spooler.AutoUpdates.Internal
{
    public abstract class CommonUpdateExecutor : IUpdateExecutor
    {
        private readonly IFileSystem fileSystem;
        private readonly ILogger logger;

        protected CommonUpdateExecutor(IFileSystem fileSystem, ILogger logger)
        {
            this.fileSystem = fileSystem;
            this.logger = logger;
        }

        public bool Execute(string executablePath)
        {
            if (string.IsNullOrEmpty(executablePath))
            {
                throw new ArgumentException("Executable path cannot be null or empty.", nameof(executablePath));
            }

            // A missing file is reported as a false result, while a null or empty path throws
            // above.
            if (!fileSystem.File.Exists(executablePath))
            {
                logger.LogError("Could not execute update package. It does not exist");
                return false;
            }

            // The test is case-insensitive and looks only at the end of the path, so "update.PS1"
            // and "update.ps1" both take the PowerShell path.
            if (!executablePath.EndsWith("ps1", StringComparison.InvariantCultureIgnoreCase))
            {
                return PlatformSpecificExecution(executablePath);
            }

            return ExecutePowershellScript(executablePath);
        }

        private bool ExecutePowershellScript(string executablePath)
        {
            using var runspace = RunspaceFactory.CreateRunspace(PlatformSpecificSessionState());
            runspace.Open();
            using var pipeline = runspace.CreatePipeline();
            var command = new Command(executablePath);

            pipeline.Commands.Add(command);
            try
            {
                pipeline.Invoke();
                // Errors written to the pipeline's error stream do not throw, so they are read
                // after Invoke, and any single one marks the run as failed; errors that stop the
                // pipeline arrive as exceptions in the catch below.
                var error = pipeline.Error.ReadToEnd();
                if (error.Count == 0)
                {
                    logger.LogDebug("The update script was executed without errors");
                    return true;
                }

                logger.LogError("The update script {ScriptName} ended with error {@Error}", executablePath, error);
                return false;
            }
            catch (Exception e)
            {
                logger.LogError(e, "The update script {ScriptName} execution finished with an error", executablePath);
                return false;
            }
            finally
            {
                // Closes the runspace on every exit path, before the using declarations dispose
                // the pipeline and then the runspace at method end.
                runspace.Close();
            }
        }

        protected abstract System.Management.Automation.Runspaces.InitialSessionState PlatformSpecificSessionState();

        protected abstract bool PlatformSpecificExecution(string executablePath);
    }
}
