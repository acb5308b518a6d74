/*
 * Resolves the previous and next version directories and stores them in the context as
 * "PreviousVersionPath", "PreviousVersion" and "NextVersionPath", keys that several other steps
 * read. Each key is added only once. An unresolved path, a key that is already present, or
 * identical previous and next paths fails the step.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;

namespace SpoolerUpdater.Update.Steps
{
    public class VersionPathResolverStep : PipelineStep
    {
        private readonly IVersionPathResolver versionPathResolver;

        public VersionPathResolverStep(IVersionPathResolver versionPathResolver, ILogger<VersionPathResolverStep> logger) : base(logger)
        {
            this.versionPathResolver = versionPathResolver;
        }

        public override bool CancelPipelineOnError => true;

        protected override bool Validate(IPipelineContext context)
        {
            return true;
        }

        protected override Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            logger.LogInformation("Resolving paths to previous and next version.");

            var previousVersionPath = versionPathResolver.ResolvePreviousVersionPath();
            if (string.IsNullOrEmpty(previousVersionPath))
            {
                logger.LogError("Path to previous version could not be resolved.");
                return Task.FromResult(false);
            }

            if (!context.Items.TryAdd("PreviousVersionPath", previousVersionPath))
            {
                logger.LogError("Path to previous version could not be added to the pipeline context.");
                return Task.FromResult(false);
            }

            // The previous directory's name must parse as a System.Version, such as 1.2.3. A name
            // like "latest" makes the constructor throw instead of reaching the false branch.
            if (!context.Items.TryAdd("PreviousVersion", new System.Version(new DirectoryInfo(previousVersionPath).Name)))
            {
                logger.LogError("Version could not be added to the pipeline context.");
                return Task.FromResult(false);
            }

            logger.LogInformation("Resolved path to previous version {PreviousVersionPath}.", previousVersionPath);

            // The previous path and version stay in the context even if resolving the next path
            // fails below.
            var nextVersionPath = versionPathResolver.ResolveNextVersionPath();
            if (string.IsNullOrEmpty(nextVersionPath))
            {
                logger.LogError("Path to next version could not be resolved.");
                return Task.FromResult(false);
            }

            // This is an ordinal string comparison; when both resolve to the same string there is
            // nothing to update.
            if (nextVersionPath == previousVersionPath)
            {
                logger.LogError("Current version is already linked to the latest version. The resolved paths are the same.");
                return Task.FromResult(false);
            }

            if (!context.Items.TryAdd("NextVersionPath", nextVersionPath))
            {
                logger.LogError("Path to next version could not be added to the pipeline context.");
                return Task.FromResult(false);
            }

            logger.LogInformation("Resolved path to next version {NextVersionPath}.", nextVersionPath);
            return Task.FromResult(true);
        }
    }
}
