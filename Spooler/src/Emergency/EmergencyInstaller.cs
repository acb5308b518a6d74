/*
 * Registers the recent-device synchronizer and its timer-driven hosted service, but only when the
 * spooler mode reports client operation; in any other mode nothing is registered.
 */
namespace Spooler.Emergency;

using Microsoft.Extensions.DependencyInjection;
using Options;

public static class EmergencyInstaller
{
    public static void InstallEmergencyPrint(
        this IServiceCollection services,
        SpoolerMode mode
    )
    {
        if (mode.IsClient())
        {
            services.AddScoped<IRecentDevicesSynchronizer, RecentDevicesSynchronizer>();
            services.AddHostedService<RecentDevicesSyncTimer>();
        }
    }
}
