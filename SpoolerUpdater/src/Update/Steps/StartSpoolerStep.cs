/*
 * Starts the Spooler through ISpoolerManager and passes its boolean result straight through as the
 * step's result, logging an error when it is false.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;
using SpoolerUpdater.SpoolerLifecycle;

namespace SpoolerUpdater.Update.Steps
{
    public class StartSpoolerStep : PipelineStep
    {
        private readonly ISpoolerManager spoolerManager;

        public StartSpoolerStep(ISpoolerManager spoolerManager, ILogger<StartSpoolerStep> logger) : base(logger)
        {
            this.spoolerManager = spoolerManager;
        }

        /// <summary>
        /// The protected setter lets a derived class change this flag; it starts as true.
        /// </summary>
        public override bool CancelPipelineOnError { get; protected set; } = true;

        protected override bool Validate(IPipelineContext context)
        {
            return true;
        }

        protected override Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            logger.LogInformation("Starting spooler.");
            // The result is not checked against the port or liveness here; only the manager's own
            // report is used.
            var started = spoolerManager.StartSpooler();

            if (!started)
            {
                logger.LogError("Spooler could not be started.");
            }

            return Task.FromResult(started);
        }
    }
}
