using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.JobServiceCommunication.StatusReporting.Internal
{
    /// <summary>
    /// Implementation of hosted service which periodically reports spooler status to the job service.
    /// </summary>
    public class StatusReportingService : IHostedService, IDisposable
    {
        private readonly IScheduledActionExecutor executor;
        private readonly ILogger<StatusReportingService> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusReportingService"/> class.
        /// </summary>
        /// <param name="statusReporter">The status reporter.</param>
        /// <param name="executorFactory">The scheduled execution executor factory.</param>
        /// <param name="logger">The logger.</param>
        public StatusReportingService(
            IStatusReporter statusReporter,
            IScheduledActionExecutorFactory executorFactory,
            ILogger<StatusReportingService> logger)
        {
            this.logger = logger;
            // Inside the Action, the async lambda becomes async void, so the timer does not wait
            // for Report. If a report takes longer than the interval, reports overlap.
            this.executor = executorFactory.Create(async () => await statusReporter.Report(CancellationToken.None));
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // This disposes the executor, which is the timer in the timer-based implementation.
            executor?.Dispose();
        }

        /// <inheritdoc/>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("Starting Spooler status reporting service.");

            // Scheduling only starts the timer and returns at once, so host startup does not wait
            // for the first report.
            executor.ScheduleExecution();

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            logger.LogInformation("Stopping Spooler status reporting service.");

            // This pauses the timer but does not wait for a report that is already running.
            executor.StopScheduledExecution();

            return Task.CompletedTask;
        }
    }
}
