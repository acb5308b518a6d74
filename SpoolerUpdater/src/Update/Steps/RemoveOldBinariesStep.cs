/*
 * Deletes every directory under the versions directory except the previous version, the next
 * version and "latest". Each deletion is tried on its own, and failures are only logged as
 * warnings. The step fails only when the versions directory cannot be resolved.
 */
using System.Collections.Generic;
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
    public class RemoveOldBinariesStep : PipelineStep
    {
        private readonly IFileSystem fileSystem;
        private readonly IVersionPathResolver versionPathResolver;

        public RemoveOldBinariesStep(IFileSystem fileSystem, IVersionPathResolver versionPathResolver, ILogger<RemoveOldBinariesStep> logger) : base(logger)
        {
            this.fileSystem = fileSystem;
            this.versionPathResolver = versionPathResolver;
        }

        public override bool CancelPipelineOnError => false;

        protected override bool Validate(IPipelineContext context)
        {
            // Execute reads both keys by index and casts them to string, so both must be present.
            return context.Items.ContainsKey("PreviousVersionPath") && context.Items.ContainsKey("NextVersionPath");
        }

        protected override Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            var versionsPath = versionPathResolver.ResolvePathToVersionsDirectory();
            if (string.IsNullOrEmpty(versionsPath))
            {
                logger.LogError("Could not resolve path to 'versions' directory");
                return Task.FromResult(false);
            }

            // Matching uses only the last path segment and is case-sensitive. For example, with
            // previous 1.2 and next 1.3, a versions directory holding 1.1, 1.2, 1.3 and latest
            // loses only 1.1.
            var directoriesToExclude = new List<string> { Path.GetFileName((string) context.Items["PreviousVersionPath"]), Path.GetFileName((string) context.Items["NextVersionPath"]), "latest" };

            logger.LogInformation("Following directories will not be deleted {ExcludedDirectories}", directoriesToExclude);

            var directoriesToDelete = fileSystem.Directory.GetDirectories(versionsPath)
                    .Where(path => !directoriesToExclude.Contains(Path.GetFileName(path)));

            logger.LogInformation("Deleting the old version directories {DirectoriesToDeleted}", directoriesToDelete);

            foreach (var directory in directoriesToDelete)
            {
                try
                {
                    fileSystem.Directory.Delete(directory, true);
                } 
                catch (System.Exception ex)
                {
                    logger.LogWarning(ex, "Could not delete {Directory}", directory);
                }
            }

            // Returns true even when some deletions threw, since those are only logged.
            return Task.FromResult(true);
        }
    }
}
