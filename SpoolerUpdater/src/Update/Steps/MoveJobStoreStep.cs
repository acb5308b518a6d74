/*
 * Copies the previous version's job store directory into the installation root, which is the
 * nearest ancestor holding a "versions" subdirectory, and records the new location in the context
 * under "NewJobStorePath". It reads "PreviousJobStorePath" from the context, so it must run after
 * the step that resolves that key. A missing key, or a store directory that is not on disk, counts
 * as nothing to do. The copy takes only files at the top of the store, overwriting existing ones,
 * and leaves the source in place.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;

namespace SpoolerUpdater.Update.Steps
{
    public class MoveJobStoreStep : PipelineStep
    {
        private readonly IFileSystem fileSystem;

        public MoveJobStoreStep(IFileSystem fileSystem, ILogger<MoveJobStoreStep> logger)
            : base(logger)
        {
            this.fileSystem = fileSystem;
        }

        public override bool CancelPipelineOnError => true;

        protected override bool Validate(IPipelineContext context)
        {
            return true;
        }

        /// <summary>
        /// Copies the Spooler job store from its previous location to the installation root,
        /// right next to the versions directory.
        /// </summary>
        protected override Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            // A missing or non-string key returns success, not failure, so the update goes on
            // without moving the store.
            if (!context.Items.TryGetValue("PreviousJobStorePath", out var value)
                || value is not string previousJobStorePath)
            {
                logger.LogError("Pipeline context does not contain the path to the job store from previous version. The job store will not be moved");
                return Task.FromResult(true);
            }

            if (!fileSystem.Directory.Exists(previousJobStorePath))
            {
                logger.LogInformation("Job store {PreviousJobStorePath} does not exist, it will not be moved", previousJobStorePath);
                return Task.FromResult(true);
            }

            var jobStoreName = fileSystem.Path.GetFileName(previousJobStorePath);
            var rootPath = FindRootPath(previousJobStorePath);

            if (string.IsNullOrEmpty(rootPath))
            {
                logger.LogError("Could not find the installation root");
                return Task.FromResult(false);
            }

            var newJobStorePath = fileSystem.Path.Combine(rootPath, jobStoreName);
            // Both sides are expanded to full paths and compared ignoring case. For example, a
            // store at C:\App\jobs whose root is C:\App gives a new path of C:\App\jobs, so
            // nothing is copied.
            if (fileSystem.DirectoryInfo.New(previousJobStorePath).FullName.ToLower() == fileSystem.DirectoryInfo.New(newJobStorePath).FullName.ToLower())
            {
                logger.LogInformation("Job store is already in the root, it will not be moved");
                return Task.FromResult(true);
            }

            try
            {
                logger.LogInformation("Copying job store from {PreviousJobStorePath} to a new location at {NewJobStorePath}", previousJobStorePath, newJobStorePath);
                CopyAll(fileSystem.DirectoryInfo.New(previousJobStorePath), fileSystem.DirectoryInfo.New(newJobStorePath));
                logger.LogInformation("Job store has been copied to a new location {NewJobStorePath}", newJobStorePath);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Could not copy job store to the new location");
                return Task.FromResult(false);
            }

            // TryAdd returns false when the key is already present, and that false becomes the
            // step's result even though the copy succeeded.
            return Task.FromResult(context.Items.TryAdd("NewJobStorePath", newJobStorePath));
        }

        /// <summary>
        /// Returns early when source and target name the same directory, ignoring case, so files
        /// are never copied onto themselves; otherwise it creates the target if needed.
        /// </summary>
        private void CopyAll(IDirectoryInfo source, IDirectoryInfo target)
        {
            if (source.FullName.ToLower() == target.FullName.ToLower())
            {
                return;
            }

            if (!fileSystem.Directory.Exists(target.FullName))
            {
                fileSystem.Directory.CreateDirectory(target.FullName);
            }

            foreach (var fileInfo in source.GetFiles())
            {
                fileInfo.CopyTo(fileSystem.Path.Combine(target.ToString(), fileInfo.Name), true);
            }
        }

        /// <summary>
        /// Walks upward, testing path itself first, until it finds a directory with an immediate
        /// "versions" subdirectory. Returns null once GetDirectoryName has no parent left. For
        /// example, /opt/app/data/jobs with /opt/app/versions present yields /opt/app.
        /// </summary>
        private string? FindRootPath(string? path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            if (!fileSystem.Directory.GetDirectories(path, "versions", SearchOption.TopDirectoryOnly).Any())
            {
                return FindRootPath(fileSystem.Path.GetDirectoryName(path));
            }

            return path;
        }
    }
}
