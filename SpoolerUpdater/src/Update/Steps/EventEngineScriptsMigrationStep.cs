/*
 * Carries the event-engine folder from the previous version over to the next one. It deletes any
 * existing event-engine folder under the next version and copies the old one in, files first and
 * then subfolders recursively. A missing source folder counts as success. The step does not cancel
 * the pipeline on error, so a false result here does not fail the update.
 */
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;

namespace SpoolerUpdater.Update.Steps;

internal class EventEngineScriptsMigrationStep : PipelineStep
{
    private readonly IFileSystem fileSystem;

    public EventEngineScriptsMigrationStep(IFileSystem fileSystem, ILogger<EventEngineScriptsMigrationStep> logger) :
        base(logger)
    {
        this.fileSystem = fileSystem;
    }

    public override bool CancelPipelineOnError => false;

    protected override bool Validate(IPipelineContext context) =>
        context.Items.ContainsKey(PipelineKeys.PreviousVersionPath) &&
        context.Items.ContainsKey(PipelineKeys.NextVersionPath);

    protected override Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
    {
        if (!context.Items.TryGetValue(PipelineKeys.PreviousVersionPath,
                out var previousVersionPathObject) || previousVersionPathObject is not string previousVersionPath)
        {
            logger.LogError(
                "Cannot migrate configuration because the path to the previous Spooler version has not been set.");
            return Task.FromResult(false);
        }

        if (!context.Items.TryGetValue(PipelineKeys.NextVersionPath,
                out var nextVersionPathObject) || nextVersionPathObject is not string nextVersionPath)
        {
            logger.LogError(
                "Cannot migrate configuration because the path to the next Spooler version has not been set.");
            return Task.FromResult(false);
        }

        var sourceDirectory = fileSystem.Path.Combine(previousVersionPath, "event-engine");
        // No event-engine folder in the previous version means nothing to migrate. The next
        // version's own folder, if there is one, is left untouched.
        if (!fileSystem.Directory.Exists(sourceDirectory))
        {
            logger.LogInformation("Skipping migration of event engine scripts, there was no source directory at {SourceDirectory}", sourceDirectory);
            return Task.FromResult(true);
        }
        
        var destinationDirectory =
            fileSystem.Path.Combine(nextVersionPath, "event-engine");

        // Deleting first replaces the destination instead of merging into it. File.Copy below is
        // called without overwrite and throws on a file that already exists.
        if (fileSystem.Directory.Exists(destinationDirectory))
        {
            fileSystem.Directory.Delete(destinationDirectory, recursive: true);
        }

        DirectoryCopy(sourceDirectory, destinationDirectory);

        return Task.FromResult(true);
    }

    private void DirectoryCopy(string sourceDirName, string destDirName)
    {
        // CreateDirectory does nothing to an existing folder and creates missing parents, so an
        // empty source still yields an empty destination.
        fileSystem.Directory.CreateDirectory(destDirName);

        var files = fileSystem.Directory.GetFiles(sourceDirName);
        foreach (var file in files)
        {
            var destFile = fileSystem.Path.Combine(destDirName, fileSystem.Path.GetFileName(file));
            fileSystem.File.Copy(file, destFile);
        }

        // Each subfolder is copied by recursion under the same name in the destination, so the
        // whole tree is reproduced depth-first.
        var subDirs = fileSystem.Directory.EnumerateDirectories(sourceDirName);
        foreach (var subDir in subDirs)
        {
            var destSubDir = fileSystem.Path.Combine(destDirName, fileSystem.Path.GetFileName(subDir));
            DirectoryCopy(subDir, destSubDir);
        }
    }
}
