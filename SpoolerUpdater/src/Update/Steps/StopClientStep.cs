/*
 * Stops the client UI for all users through the lifecycle manager and returns its result as the
 * step's result. A false result is logged as a warning rather than an error, and
 * CancelPipelineOnError is false for this step.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;
using Spooler.Client.Lifecycle;

namespace SpoolerUpdater.Update.Steps
{
    public class StopClientStep : PipelineStep
    {
        private readonly ISpoolerClientLifecycleManager spoolerClientLifecycleManager;

        public StopClientStep(ISpoolerClientLifecycleManager spoolerClientLifecycleManager, ILogger<StopClientStep> logger)
            : base(logger)
        {
            this.spoolerClientLifecycleManager = spoolerClientLifecycleManager;
        }

        public override bool CancelPipelineOnError => false;

        protected override bool Validate(IPipelineContext context)
        {
            return true;
        }

        protected override Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            logger.LogInformation("Stopping client UI for all users.");
            var success = spoolerClientLifecycleManager.StopClients();

            if (!success)
            {
                logger.LogWarning("Clients could not be stopped. It might be possible that some of the clients were already shut down.");
            }

            // False still reaches the pipeline as the step's result even though it is only logged
            // as a warning.
            return Task.FromResult(success);
        }
    }
}
