// Registers the stand-ins for the updater's host-bound parts where the platform registered none.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using SpoolerUpdater.FileSystem;
using SpoolerUpdater.SpoolerLifecycle;

namespace SpoolerUpdater.StandIns
{
    public static class StandInsInstaller
    {
        public static IServiceCollection InstallStandIns(this IServiceCollection services)
        {
            services.TryAddSingleton<ISpoolerManager, ServiceManagerStandIn>();
            services.TryAddSingleton<IFileUtilities, LinkStandIn>();
            return services;
        }
    }
}
