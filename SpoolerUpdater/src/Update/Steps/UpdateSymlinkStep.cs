/*
 * Points the "latest" link, which sits beside the version directories, at the next version through
 * IFileUtilities. The step fails when the link target cannot be set.
 */
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;
using SpoolerUpdater.FileSystem;

namespace SpoolerUpdater.Update.Steps
{
    public class UpdateSymlinkStep : PipelineStep
    {
        private readonly IFileSystem fileSystem;
        private readonly IFileUtilities fileUtilities;

        public override bool CancelPipelineOnError { get; protected set; } = true;

        public UpdateSymlinkStep(IFileSystem fileSystem, IFileUtilities fileUtilities, ILogger<UpdateSymlinkStep> logger)
            : base(logger)
        {
            this.fileSystem = fileSystem;
            this.fileUtilities = fileUtilities;
        }

        protected override bool Validate(IPipelineContext context)
        {
            return context.Items.ContainsKey("NextVersionPath");
        }

        protected override Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            // Validate guarantees the key exists; the cast assumes it holds a string.
            var nextVersionPath = (string)context.Items["NextVersionPath"];
            // The link lives in the parent of the next version, for example
            // /opt/app/versions/latest for /opt/app/versions/2.4.1. The null-forgiving operator
            // assumes the path has a parent.
            var versionDirectory = fileSystem.Path.GetDirectoryName(nextVersionPath);
            var linkPath = fileSystem.Path.Combine(versionDirectory!, "latest");

            logger.LogInformation("Setting the target of `latest` symlink at {SymlinkPath} to next version {NextVersionPath}.", linkPath, nextVersionPath);

            if (!fileUtilities.TrySetTargetOfLink(linkPath, nextVersionPath))
            {
                logger.LogError("The target of 'latest' symlink could not be updated.");
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }
    }
}
