/*
 * Stops the Spooler through ISpoolerManager and returns its result unchanged. A false result is
 * logged only as a warning, and CancelPipelineOnError is false for this step.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;
using SpoolerUpdater.SpoolerLifecycle;

namespace SpoolerUpdater.Update.Steps
{
    public class StopSpoolerStep : PipelineStep
    {
        private readonly ISpoolerManager spoolerManager;

        public StopSpoolerStep(ISpoolerManager spoolerManager, ILogger<StopSpoolerStep> logger) : base(logger)
        {
            this.spoolerManager = spoolerManager;
        }

        public override bool CancelPipelineOnError => false;

        protected override bool Validate(IPipelineContext context)
        {
            return true;
        }

        protected override Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            logger.LogInformation("Stopping spooler.");
            var success = spoolerManager.StopSpooler();

            if (!success)
            {
                logger.LogWarning("Spooler could not be stopped. It might be possible that the Spooler was already shut down.");
            }

            // False is still handed to the pipeline as this step's result, and the warning is the
            // only other trace of it.
            return Task.FromResult(success);
        }
    }
}
