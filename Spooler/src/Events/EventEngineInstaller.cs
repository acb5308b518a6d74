/*
 * Chooses the event engine from options: the PowerShell-script engine when enabled, otherwise the
 * no-op engine. Either is registered as a singleton, so one instance serves the whole process.
 */
namespace Spooler.Events;

using Microsoft.Extensions.DependencyInjection;
using Options;

public static class EventEngineInstaller
{
    public static void InstallEventEngine(this IServiceCollection serviceCollection, SpoolerOptions spoolerOptions)
    {
        if (spoolerOptions.EventEngineEnabled)
        {
            serviceCollection.AddSingleton<IEventEngine, PowerShellEventEngine>();
        }
        else
        {
            serviceCollection.AddSingleton<IEventEngine, NoopEventEngine>();
        }
    }
}
