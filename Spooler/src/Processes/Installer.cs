/*
 * Registers the process executor as one shared instance for every consumer.
 */
using Microsoft.Extensions.DependencyInjection;
using Spooler.Processes.Async;

namespace Spooler.Processes;

public static class Installer
{
    public static void InstallProcesses(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<IAsyncProcessExecutor, AsyncProcessExecutor>();
    }
}
