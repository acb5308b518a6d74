/*
 * Runs one action repeatedly on a thread-pool timer, spacing runs by the configured reporting
 * interval plus a random jitter. ScheduleExecution creates the timer on its first call,
 * StopScheduledExecution pauses it without releasing it, and Dispose releases it;
 * StopScheduledExecution needs ScheduleExecution to have run first.
 */
using Microsoft.Extensions.Logging;
using Spooler.Options;
using System;
using System.Threading;

namespace Spooler.JobServiceCommunication.StatusReporting.Internal
{
    /// <summary>
    /// The implementation of <see cref="IScheduledActionExecutor"/> which uses timer for schedule execution.
    /// </summary>
    internal class TimerScheduledActionExecutor : IScheduledActionExecutor, IDisposable
    {
        private readonly Action action;
        private readonly ILogger<TimerScheduledActionExecutor> logger;
        private readonly IOptionsModifiedMonitor<StatusReportingOptions> statusReportingMonitor;
        private Timer executor;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimerScheduledActionExecutor"/> class.
        /// </summary>
        /// <param name="action">The action to be executed.</param>
        /// <param name="statusReportingMonitor">The status reporting options.</param>
        /// <param name="logger">The logger.</param>
        public TimerScheduledActionExecutor(Action action, IOptionsModifiedMonitor<StatusReportingOptions> statusReportingMonitor, ILogger<TimerScheduledActionExecutor> logger)
        {
            this.action = action;
            this.statusReportingMonitor = statusReportingMonitor;
            this.logger = logger;
        }

        /// <inheritdoc/>
        public void ScheduleExecution()
        {
            // One jitter value sets both the first delay and the extra period: an interval of 60
            // s, a max jitter of 10 s and a draw of 3,500 ms give a first run after 3.5 s and then
            // one every 63.5 s.
            var jitter = RandomJitter();
            var effectiveInterval = statusReportingMonitor.CurrentValue.ReportingInterval + jitter;

            logger.LogInformation("Status will be reported with interval {StatusReportingInterval}", effectiveInterval);

            // Later calls only log a newly computed interval; the existing timer keeps its first
            // schedule.
            if (executor == null)
            {
                executor = new Timer((_) => action?.Invoke(), null, jitter, effectiveInterval);
            }
        }

        /// <inheritdoc/>
        public void StopScheduledExecution()
        {
            // Change(-1, -1) stops further ticks but keeps the timer object, so Dispose is still
            // needed to release it.
            executor.Change(-1, -1);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            executor?.Dispose();
        }

        private TimeSpan RandomJitter()
        {
            var maxJitterInMs = (int)statusReportingMonitor.CurrentValue.MaxJitter.TotalMilliseconds;
            var random = new Random();
            // Random.Next yields 0 up to one below the maximum, so a zero MaxJitter gives no
            // jitter and a negative one throws.
            return TimeSpan.FromMilliseconds(random.Next(maxJitterInMs));
        }
    }
}
