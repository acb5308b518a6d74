/*
 * Starts the client UI for all users from the next version's directory. Validation rejects a
 * "NextVersionPath" that does not exist on disk but lets a missing key pass. Execute only logs an
 * error when clients are not started and still returns success.
 */
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;
using Spooler.Client.Lifecycle;

namespace SpoolerUpdater.Update.Steps
{
    public class StartClientStep : PipelineStep
    {
        private readonly IFileSystem fileSystem;
        private readonly ISpoolerClientLifecycleManager spoolerClientLifecycleManager;

        public StartClientStep(ISpoolerClientLifecycleManager spoolerClientLifecycleManager, IFileSystem fileSystem, ILogger<StartClientStep> logger)
            : base(logger)
        {
            this.spoolerClientLifecycleManager = spoolerClientLifecycleManager;
            this.fileSystem = fileSystem;
        }

        public override bool CancelPipelineOnError => true;

        protected override bool Validate(IPipelineContext context)
        {

            if (context.TryGetKeyAndCheckType<string>("NextVersionPath", out var nextVersionPath))
            {
                if (!fileSystem.Directory.Exists(nextVersionPath))
                {
                    logger.LogError("Next version path {NextVersionPath} does not exist", nextVersionPath);
                    return false;
                }

                return true;
            }

            return true;
        }

        protected override Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            var started = false;
            // When TryGetKeyAndCheckType returns false, StartClients is never called, started
            // stays false and the failure is logged.
            if (context.TryGetKeyAndCheckType<string>("NextVersionPath", out var nextVersionPath))
            {
                logger.LogInformation("Starting client UI for all users.");
                started = spoolerClientLifecycleManager.StartClients(nextVersionPath);
            }

            if (!started)
            {
                logger.LogError("Clients could not be started.");
            }

            // Success is returned whatever happened above.
            return Task.FromResult(true);
        }
    }
}
