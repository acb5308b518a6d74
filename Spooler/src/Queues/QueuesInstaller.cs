/*
 * Registers queue services in the container: the process services, a singleton queue state service
 * and a singleton queue manager chosen by the operating system when this runs. Windows also gets a
 * queue finder, and every other platform, not only macOS, gets the OSX manager.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using Spooler.Queues.Management;
using Spooler.Queues.Management.OSX;
using Spooler.Queues.Management.Windows;
using Spooler.Queues.State;

namespace Spooler.Queues;

public static class QueuesInstaller
{
    public static void InstallQueues(this IServiceCollection serviceCollection)
    {
        Processes.Installer.InstallProcesses(serviceCollection);
        serviceCollection.AddSingleton<IQueueStateService, QueueStateService>();

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            serviceCollection.AddSingleton<IQueueManager, WindowsQueueManager>();
            serviceCollection.AddSingleton<IWindowsQueuesFinder, WindowsQueuesFinder>();
        }
        else
        {
            serviceCollection.AddSingleton<IQueueManager, OSXQueueManager>();
        }
    }
}
