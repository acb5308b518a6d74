using Microsoft.Extensions.DependencyInjection;
using Spooler.JobServiceCommunication.StatusReporting.Internal;
using Microsoft.Extensions.Hosting;

namespace Spooler.JobServiceCommunication.StatusReporting
{
    /// <summary>
    /// Installer of the services which handles reporting of Spooler's status.
    /// </summary>
    public static class StatusReportingInstaller
    {
        /// <summary>
        /// Install status reporting functionality and register appropriate dependencies.
        /// </summary>
        /// <param name="serviceCollection">The service collection.</param>
        /// <returns>Modified service collection.</returns>
        public static IServiceCollection InstallStatusReporting(
            this IServiceCollection serviceCollection)
        {
            // All four services are singletons, so one reporter and one executor serve the whole
            // process. StatusReportingService is added as an IHostedService so that the host
            // starts and stops it.
            return serviceCollection
                .AddSingleton<ISpoolerInfoProvider, SpoolerInfoProvider>()
                .AddSingleton<IStatusReporter, StatusReporter>()
                .AddSingleton<IScheduledActionExecutorFactory, ScheduledActionExecutorFactory>()
                .AddSingleton<IHostedService, StatusReportingService>();
        }
    }
}
