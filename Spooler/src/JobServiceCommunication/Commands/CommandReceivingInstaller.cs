/*
 * Registers everything the spooler needs to receive commands over SignalR and process them: the
 * endpoint and connection factory that open the hub connection, one transient handler per command
 * type, the hub method handlers, the receiving service and its hosted wrapper, and the per-command
 * queues and processing services.
 */
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using WelsaRio.Api.JobService.Models;
using Spooler.AutoUpdates;
using Spooler.JobServiceCommunication.Commands.Descriptors;
using Spooler.JobServiceCommunication.Commands.Handlers;
using Spooler.JobServiceCommunication.Commands.Handling;
using Spooler.JobServiceCommunication.Commands.SignalRHandlers;

namespace Spooler.JobServiceCommunication.Commands;

public static class CommandReceivingInstaller
{
    public static void InstallCommandReceiving(this IServiceCollection services)
    {
        // MultiUriEndPoint and the connection factory are singletons, so the one receiving service
        // that builds the hub connection keeps using the same instances across every reconnect.
        services.AddSingleton<MultiUriEndPoint>();
        services.AddSingleton<IConnectionFactory, MultiHttpConnectionFactory>();
        services.AddSingleton<IHubConnectionBuilder, HubConnectionBuilder>();

        services.AddTransient<ICommandHandler<PrintJobCommand>, PrintJobCommandHandler>();
        services.AddTransient<ICommandHandler<DeleteJobCommand>, DeleteJobCommandHandler>();
        services.AddTransient<ICommandHandler<GeneratePreviewCommand>, GeneratePreviewCommandHandler>();
        services.AddTransient<ICommandHandler<NotifyUserCommand>, NotifyUserCommandHandler>();
        services.AddTransient<ICommandHandler<UpdateConfigurationCommand>, UpdateConfigurationCommandHandler>();
        services.InstallAutoUpdates();
        services.AddTransient<ICommandHandler<UpdateSpoolerCommand>, UpdateSpoolerCommandHandler>();
        
        services.InstallSignalRHandlers();
        services.AddSingleton<SignalRCommandReceivingService, SignalRCommandReceivingService>();
        // ICommandReceivingService resolves to the same singleton instance as the concrete type,
        // so there is one hub connection whichever type is asked for.
        services.AddSingleton<ICommandReceivingService>(ctx => ctx.GetRequiredService<SignalRCommandReceivingService>());

        services.AddSingleton<IHostedService, CommandReceivingHostedService>();

        services.InstallCommandHandling();
        services.InstallDescriptors();
    }
}
