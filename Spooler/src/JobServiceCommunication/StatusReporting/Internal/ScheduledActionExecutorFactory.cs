using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Spooler.Options;

namespace Spooler.JobServiceCommunication.StatusReporting.Internal
{
    /// <summary>
    /// Factory for <see cref="IScheduledActionExecutor"/>.
    /// </summary>
    internal class ScheduledActionExecutorFactory : IScheduledActionExecutorFactory
    {
        private readonly IServiceProvider serviceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduledActionExecutorFactory"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        public ScheduledActionExecutorFactory(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <inheritdoc/>
        public IScheduledActionExecutor Create(Action action)
        {
            // The options monitor and the logger are taken from the container on every Create
            // call. GetService returns null if they are not registered, which would fail only
            // later, when the executor is used.
            return new TimerScheduledActionExecutor(
                action,
                serviceProvider.GetService<IOptionsModifiedMonitor<StatusReportingOptions>>(),
                serviceProvider.GetService<ILogger<TimerScheduledActionExecutor>>());
        }
    }
}
