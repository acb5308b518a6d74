/*
 * Reads the job store path from the previous version's local.json and stores it as an absolute
 * path under "PreviousJobStorePath", which MoveJobStoreStep consumes. It needs
 * "PreviousVersionPath" already in the context. A missing key or unreadable local configuration
 * fails the step. An absent or null path setting lets the step succeed with nothing added.
 */
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;
using SpoolerUpdater.Configuration;

namespace SpoolerUpdater.Update.Steps
{
    public class PreviousVersionJobStorePathResolverStep : PipelineStep
    {
        private readonly IConfigurationReaderWriter configurationReaderWriter;
        private readonly IFileSystem fileSystem;

        public PreviousVersionJobStorePathResolverStep(IConfigurationReaderWriter configurationReaderWriter, IFileSystem fileSystem, ILogger<PreviousVersionJobStorePathResolverStep> logger) : base(logger)
        {
            this.configurationReaderWriter = configurationReaderWriter;
            this.fileSystem = fileSystem;
        }

        public override bool CancelPipelineOnError => true;

        protected override bool Validate(IPipelineContext context)
        {
            return true;
        }

        protected override Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            if (!context.Items.TryGetValue("PreviousVersionPath", out var previousVersionPathValue)
                || previousVersionPathValue is not string previousVersionPath)
            {
                logger.LogError("Could not retrieve previous version path from the context");
                return Task.FromResult(false);
            }

            // ReadConfiguration is given the previous version's configuration directory, and only
            // the entry keyed "local.json" is used from the result.
            if (!configurationReaderWriter.ReadConfiguration(fileSystem.Path.Combine(previousVersionPath, "configuration")).TryGetValue("local.json", out var local))
            {
                logger.LogError("Could not read local configuration");
                return Task.FromResult(false);
            }

            var jobStoreToken = local.SelectToken("$.JobStoreOptions.Path");

            if (jobStoreToken is null)
            {
                logger.LogInformation("Job store path could not be retrieved from configuration");
                return Task.FromResult(true);
            }

            var jobStorePath = jobStoreToken.ToObject<string>();

            if (jobStorePath is null)
            {
                logger.LogError("Job store path is not a string. Something went horribly wrong");
                return Task.FromResult(true);
            }

            // A relative setting is resolved against the previous version directory. Trimming the
            // trailing separator keeps GetFileName in the move step from returning an empty name.
            // For example, "jobs/" under /opt/app/versions/1.2 becomes /opt/app/versions/1.2/jobs.
            jobStorePath = fileSystem.Path.TrimEndingDirectorySeparator(fileSystem.Path.GetFullPath(jobStorePath, previousVersionPath));

            return Task.FromResult(context.Items.TryAdd("PreviousJobStorePath", jobStorePath));
        }
    }
}
