/*
 * Registers one SignalRHandler per command type, six in all, as ISignalRHandler; the receiving
 * service takes them as an enumerable and attaches each to its hub connection, so a command type
 * missing here is never received.
 */
using Microsoft.Extensions.DependencyInjection;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.Commands.SignalRHandlers;

public static class SignalRMethodHandlerInstaller
{
    public static IServiceCollection InstallSignalRHandlers(this IServiceCollection serviceCollection)
    {
        return serviceCollection.AddTransient<ISignalRHandler, SignalRHandler<PrintJobCommand>>()
            .AddTransient<ISignalRHandler, SignalRHandler<UpdateConfigurationCommand>>()
            .AddTransient<ISignalRHandler, SignalRHandler<GeneratePreviewCommand>>()
            .AddTransient<ISignalRHandler, SignalRHandler<NotifyUserCommand>>()
            .AddTransient<ISignalRHandler, SignalRHandler<UpdateSpoolerCommand>>()
            .AddTransient<ISignalRHandler, SignalRHandler<DeleteJobCommand>>();
    }
}
