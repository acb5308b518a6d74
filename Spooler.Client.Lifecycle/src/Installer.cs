using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using Spooler.Client.Lifecycle.OSX;
using Spooler.Client.Lifecycle.Windows;

namespace Spooler.Client.Lifecycle
{
    /// <summary>
    /// Registers the lifecycle manager that matches the host OS, so callers resolve a single
    /// ISpoolerClientLifecycleManager whatever the platform.
    /// </summary>
    public static class Installer
    {
        public static IServiceCollection InstallSpoolerClientLifecycle(this IServiceCollection services)
        {
            services.AddOptions();
            // The platform is checked once, at registration time. Only the Windows branch
            // registers IWindowsProcessLauncher, because nothing else resolves it.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                services.AddSingleton<ISpoolerClientLifecycleManager, WindowsSpoolerClientLifecycleManager>();
                services.AddSingleton<IWindowsProcessLauncher, WindowsProcessLauncher>();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                services.AddSingleton<ISpoolerClientLifecycleManager, OSXSpoolerClientLifecycleManager>();
            }
            else // By default just use noop manager to avoid errors
            {
                services.AddSingleton<ISpoolerClientLifecycleManager, NoopSpoolerClientLifecycleManager>();
            }

            return services;
        }
    }
}
