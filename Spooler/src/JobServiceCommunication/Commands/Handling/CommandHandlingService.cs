/*
 * Runs a background loop for one command type that takes commands from its queue one at a time and
 * hands each to a handler created through the command's descriptor. Each command gets its own DI
 * scope and a time limit from the descriptor's HandlingTimeout, combined with the host's stopping
 * token. Failures are logged and the loop moves on to the next command.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using WelsaRio.Api.JobService.Models;
using Spooler.JobServiceCommunication.Commands.Descriptors;
using TorleTec.Logging.Scope;

namespace Spooler.JobServiceCommunication.Commands.Handling;

internal class CommandHandlingService<T> : BackgroundService
    where T : Command
{
    private readonly ICommandDescriptor<T> commandDescriptor;
    private readonly ICommandHandlingQueue<T> commandHandlingQueue;
    private readonly IServiceProvider serviceProvider;
    private readonly ILogger<CommandHandlingService<T>> logger;

    public CommandHandlingService(ICommandHandlingQueue<T> commandHandlingQueue, ICommandDescriptor<T> commandDescriptor, IServiceProvider serviceProvider,
        ILogger<CommandHandlingService<T>> logger)
    {
        this.commandHandlingQueue = commandHandlingQueue;
        this.commandDescriptor = commandDescriptor;
        this.serviceProvider = serviceProvider;
        this.logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        logger.LogInformation("Starting handling service for {CommandName} commands", typeof(T).Name);
        
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                var commandFromMainQueue = await commandHandlingQueue.DequeueCommandForProcessing(stoppingToken);
                await HandleCommandFromMainQueue(commandFromMainQueue, stoppingToken);
            }
            catch (Exception e) when (e is not OperationCanceledException || !stoppingToken.IsCancellationRequested)
            {
                logger.LogError(e, "There was an unexpected error while handling {CommandName}", typeof(T).Name);
            }
        }
        
        logger.LogInformation("Handling service for {CommandName} commands stopped", typeof(T).Name);
    }

    protected virtual async Task HandleCommandFromMainQueue(T command, CancellationToken stoppingToken)
    {
        logger.LogInformation("Dequeued command {@Command} for processing", command);
        using (new ActivityScope(command.CorrelationId))
        {
            // A new scope per command, disposed once handling ends, so scoped services created
            // through it live only for this one command.
            using var scope = serviceProvider.CreateScope();
            var handler = commandDescriptor.CreateHandler(scope);
            using (var timeoutCts = new CancellationTokenSource(commandDescriptor.HandlingTimeout))
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken, timeoutCts.Token))
                {
                    // WaitAsync ends the wait when the timeout or host stop fires even if the
                    // handler ignores the token, throwing OperationCanceledException to
                    // ExecuteAsync; a false result is only logged and the command is not retried.
                    if (await handler.Handle(command, cts.Token).WaitAsync(cts.Token))
                    {
                        logger.LogInformation("Command {@Command} has been successfully handled", command);
                    }
                    else
                    {
                        logger.LogError("Command {@Command} has not been successfully handled", command);
                    }
                }
            }
        }
    }
}
