/*
 * Gives each command type its own singleton queue and a hosted service that drains it;
 * PrintJobCommand gets its queue here but is drained by PrintJobCommandHandlingService instead of
 * the generic CommandHandlingService.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.Commands.Handling;

public static class CommandHandlingInstaller
{
    public static IServiceCollection InstallCommandHandling(this IServiceCollection serviceCollection)
    {
        return serviceCollection.InstallCommandHandler<DeleteJobCommand>()
            .InstallCommandHandler<NotifyUserCommand>()
            .InstallCommandHandler<GeneratePreviewCommand>()
            .InstallCommandHandler<UpdateConfigurationCommand>()
            .InstallCommandHandler<UpdateSpoolerCommand>()
            .AddSingleton<ICommandHandlingQueue<PrintJobCommand>, CommandHandlingQueue<PrintJobCommand>>()
            .AddSingleton<IHostedService, PrintJobCommandHandlingService>();
    }

    /// <summary>
    /// Queue and service are both singletons, so the SignalR handler that enqueues a T and the
    /// hosted service that dequeues it share one queue instance.
    /// </summary>
    private static IServiceCollection InstallCommandHandler<T>(this IServiceCollection serviceCollection) where T : Command
    {
        return serviceCollection
            .AddSingleton<ICommandHandlingQueue<T>, CommandHandlingQueue<T>>()
            .AddSingleton<IHostedService, CommandHandlingService<T>>();
    }
}
