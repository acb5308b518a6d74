/*
 * Runs one PowerShell script per named event and lets the script read and replace a value passed
 * by reference. Scripts are the .ps1 files in an event-handlers folder under the current
 * directory. They are read once, on the first emit, and keyed by file name without extension. Each
 * emit opens a fresh runspace, exposes the value as $variable and a per-event logger as $logger,
 * runs the script text, and then copies the value back.
 */
namespace Spooler.Events;

using System.IO.Abstractions;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Extensions.Logging;

internal class PowerShellEventEngine : IEventEngine
{
    /// <summary>
    /// Resolved when the engine is constructed, so a later change of the working directory does not
    /// move the folder.
    /// </summary>
    private readonly string scriptFolder = Path.Combine(Directory.GetCurrentDirectory(), "event-handlers");

    private readonly IFileSystem fileSystem;
    private readonly ILogger<PowerShellEventEngine> logger;
    private readonly ILoggerFactory loggerFactory;
    private readonly Lazy<Dictionary<string, string>> scripts;

    public PowerShellEventEngine(
        IFileSystem fileSystem,
        ILoggerFactory loggerFactory
    )
    {
        this.fileSystem = fileSystem;
        this.loggerFactory = loggerFactory;
        logger = loggerFactory.CreateLogger<PowerShellEventEngine>();
        // Lazy defers reading the folder until the first event. Files are loaded once, so later
        // changes on disk are not picked up.
        scripts = new Lazy<Dictionary<string, string>>(GetAllPwsScripts);
    }

    public void EmitEvent<T>(string eventName, ref T variable)
    {
        logger.LogDebug("Event was called with name {eventName}.", eventName);

        // Events without a loaded script return without touching the variable.
        if (!scripts.Value.ContainsKey(eventName))
        {
            logger.LogWarning(
                "Event {eventName} was called but no script for it was loaded from {scriptFolder}.",
                eventName,
                scriptFolder
            );
            return;
        }

        logger.LogDebug("{ScriptName} will by applied to called event.", eventName + ".ps1");
        using var runspace = RunspaceFactory.CreateRunspace();
        runspace.Open();

        // Wrapping the value in a PSReference lets the script assign a new value through
        // $variable.Value, and that new value is read back after invocation.
        var variableReference = new PSReference(variable);
        runspace.SessionStateProxy.SetVariable("variable", variableReference);

        var wrappedLogger = new LoggerWrapper(loggerFactory.CreateLogger(eventName));
        runspace.SessionStateProxy.SetVariable("logger", wrappedLogger);

        using var pipe = runspace.CreatePipeline();

        // The dictionary holds script text rather than a path, so the command is built as an
        // inline script (isScript true), not in a local scope.
        var command = new Command(scripts.Value[eventName], true, false);

        pipe.Commands.Add(command);

        try
        {
            pipe.Invoke();
            // Non-terminating script errors land in the Error stream instead of throwing. They are
            // only logged, and the variable is still copied back.
            var error = pipe.Error.ReadToEnd();
            // The cast throws if the script stored a value of another type. That exception is
            // caught and logged below, and the caller's variable keeps its old value.
            variable = (T) variableReference.Value;

            if (error.Count == 0)
            {
                logger.LogDebug("PowerShell script finished without error.");
            }
            else
            {
                logger.LogError(
                    "PowerShell script {ScriptName} ended with error {Error}.",
                    eventName + ".ps1",
                    error
                );
            }
        }
        catch (Exception e)
        {
            logger.LogError(e, "PowerShell script {ScriptName} execution finished with an error.", eventName);
        }
        finally
        {
            // In finally, so the runspace is closed even when invocation or the cast throws.
            runspace.Close();
        }
    }

    private Dictionary<string, string> GetAllPwsScripts()
    {
        var scriptsBuilder = new Dictionary<string, string>();

        // A missing folder yields an empty map, so every event then logs the no-script warning.
        if (!fileSystem.Directory.Exists(scriptFolder))
        {
            logger.LogWarning("Folder with event engine scripts was not found!");
            return scriptsBuilder;
        }

        // The extension comparison is exact, so only files ending in lower-case .ps1 are loaded.
        var scriptFiles = fileSystem.Directory.GetFiles(scriptFolder)
            .Where(x => Path.GetExtension(x) == ".ps1")
            .Select(x => x);

        foreach (var file in scriptFiles)
        {
            scriptsBuilder.Add(fileSystem.Path.GetFileNameWithoutExtension(file), fileSystem.File.ReadAllText(file));
        }

        logger.LogDebug("Loaded scripts: {Scripts}", scriptsBuilder.Keys);
        return scriptsBuilder;
    }
}
