/*
 * Binds one command type to a hub method: when the site server invokes the method named by the
 * command's descriptor, the deserialized command is pushed onto that type's queue, and handling
 * happens later in the hosted handling service, outside this callback.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using WelsaRio.Api.JobService.Models;
using Spooler.JobServiceCommunication.Commands.Descriptors;
using Spooler.JobServiceCommunication.Commands.Handling;
using TorleTec.Logging.Scope;

namespace Spooler.JobServiceCommunication.Commands.SignalRHandlers;

internal class SignalRHandler<TCommand> :
    ISignalRHandler
    where TCommand : Command
{
    private readonly ICommandDescriptor<TCommand> commandDescriptor;
    private readonly ICommandHandlingQueue<TCommand> commandHandlingQueue;
    private readonly ILogger<TCommand> logger;

    public SignalRHandler(ICommandHandlingQueue<TCommand> commandHandlingQueue, ICommandDescriptor<TCommand> commandDescriptor,
        ILogger<TCommand> logger)
    {
        this.commandHandlingQueue = commandHandlingQueue;
        this.commandDescriptor = commandDescriptor;
        this.logger = logger;
    }
    
    public void RegisterHandler(HubConnection hubConnection)
    {
        // The payload is deserialized as TCommand; registration happens once per hub connection,
        // when it is built.
        hubConnection.On<TCommand>(commandDescriptor.SignalRMethodName, MethodHandler);
    }

    private async Task MethodHandler(TCommand command)
    {
        using (new ActivityScope(command.CorrelationId))
        {
            try
            {
                logger.LogInformation("Enqueuing command {@Command} for processing", command);
                // Enqueuing uses CancellationToken.None and failures are only logged, so the hub
                // invocation returns without error and the command is dropped.
                await commandHandlingQueue.EnqueueCommandForProcessing(command, CancellationToken.None);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Could not enqueue command {@Command} for processing", command);
            }
        }
    }
}
