using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using WelsaRio.Api.JobService.Models;
using Spooler.JobServiceCommunication.Commands.Descriptors;
using Spooler.JobServiceCommunication.Commands.Handlers;
using TorleTec.Logging.Scope;

namespace Spooler.JobServiceCommunication.Commands.Handling;

/// <summary>
/// Handles incoming print job commands in a per-device queue.
/// </summary>
internal class PrintJobCommandHandlingService : CommandHandlingService<PrintJobCommand>
{
    private readonly ICommandDescriptor<PrintJobCommand> commandDescriptor;
    private readonly IServiceProvider serviceProvider;
    private readonly ILogger<PrintJobCommandHandlingService> logger;
    // This object will contain the queues for devices that are handling incoming commands
    private readonly ConcurrentDictionary<long, PerDeviceQueue> perDeviceQueues = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="PrintJobCommandHandlingService"/>.
    /// </summary>
    public PrintJobCommandHandlingService(
        ICommandHandlingQueue<PrintJobCommand> commandHandlingQueue,
        ICommandDescriptor<PrintJobCommand> commandDescriptor,
        IServiceProvider serviceProvider,
        ILogger<PrintJobCommandHandlingService> logger
    ) : base(commandHandlingQueue, commandDescriptor, serviceProvider, logger)
    {
        this.commandDescriptor = commandDescriptor;
        this.serviceProvider = serviceProvider;
        this.logger = logger;
    }

    /// <inheritdoc />
    protected override async Task HandleCommandFromMainQueue(PrintJobCommand command, CancellationToken stoppingToken)
    {
        // We will use the device ID for differentiating which queue the job/command belongs to
        long deviceId = command.Device.Id;

        logger.LogInformation(
            "Enqueuing command {@Command} to be processed by device-specific queue with id {DeviceId}",
            command,
            deviceId
        );

        // Setting up now two levels of queues. Each queue is unbounded so that the first-level queue can always work, reducing chance of jobserver deadlock 
        // First-level queue will be the one with deviceId as keys
        // Grab or create the device-specific queue and its monitoring task. Monitoring task will be run in the background until the service is stopped
        await perDeviceQueues
            // Publish job to its device-specific queue that will be monitored by the monitoring task
            .GetOrAdd(deviceId, _ =>
            {
                // This is the actual second-level queue for the devices
                Channel<PrintJobCommand> deviceRelatedCommandChannel = Channel.CreateUnbounded<PrintJobCommand>();
                // The monitoring task starts as soon as the queue is created and keeps running
                // until the queue is completed and drained. Each device ID is handled by exactly one
                // reader, so a device's commands run one at a time in arrival order. GetOrAdd may
                // call this factory more than once under a race, which could start a monitor for a
                // queue that is then discarded.
                return new PerDeviceQueue(
                    deviceRelatedCommandChannel,
                    StartMonitoringChannel(deviceRelatedCommandChannel, CancellationToken.None)
                );
            })
            .Channel.Writer.WriteAsync(command, stoppingToken);
    }

    /// <summary>
    /// Monitors channel for available commands to be processed of an active device, until the cancellation is requested.
    /// </summary>
    private async Task StartMonitoringChannel(ChannelReader<PrintJobCommand> channel, CancellationToken cancellationToken)
    {
        // Once StopAsync completes the writer, ReadAsync throws ChannelClosedException when the
        // queue is empty. The catch logs that, and the loop ends once the queue is completed and
        // drained, or the token is cancelled.
        while (!cancellationToken.IsCancellationRequested && !channel.Completion.IsCompleted)
        {
            // Any failure is logged and the loop goes on to the next command. A single bad command
            // therefore never stops the device's queue.
            try
            {
                // We must keep waiting even when no new commands are there
                // When cancelled the channel will raise the cancellation exception, exiting the cycle
                var deviceRelatedCommand = await channel.ReadAsync(cancellationToken);

                // Each command gets its own correlation scope, so its log lines can be traced
                // apart from commands for other devices.
                using (new ActivityScope(deviceRelatedCommand?.CorrelationId))
                {
                    // Because of the iterations storage, every iteration has to be handled in a new service provider scope
                    using var serviceScope = serviceProvider.CreateScope();

                    logger.LogInformation(
                        "Dequeued command {@Command} for processing from device-specific queue with id {DeviceId}",
                        deviceRelatedCommand,
                        deviceRelatedCommand?.Device.Id
                    );

                    // Handler gets created in the service scope so we can control from outside when it can clean up and release the unreimplemented dependencies
                    ICommandHandler<PrintJobCommand> commandHandler = commandDescriptor.CreateHandler(serviceScope);

                    // Sets the time out for this handling
                    using CancellationTokenSource handlingTimeout = new CancellationTokenSource(commandDescriptor.HandlingTimeout);

                    // Combine the cancellation tokens, so that we are able to stop the command handling even when it does not respond to the Timeout of the command at any time 
                    using CancellationTokenSource handlingOfCommandTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, handlingTimeout.Token);

                    // WaitAsync is here to ensure that there are not any forgotten execution paths to Handle, which would not look for the result of Handle, ignoring the Token.
                    if (await commandHandler.Handle(deviceRelatedCommand!, handlingOfCommandTokenSource.Token).WaitAsync(handlingOfCommandTokenSource.Token))
                        logger.LogInformation("Command {@Command} has been successfully handled", deviceRelatedCommand);
                    else
                        logger.LogError("Command {@Command} has not been successfully handled", deviceRelatedCommand);
                }
            }
            catch (Exception e) when (e is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                // The filter lets OperationCanceledException escape only when shutdown was
                // requested. A cancellation caused by the handling timeout is logged here, and the
                // loop moves on to the next command.
                logger.LogError(e, "There was an unexpected error while handling {CommandName}", nameof(PrintJobCommand));
            }
        }
    }

    /// <inheritdoc />
    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // The base service stops first, so no new commands reach the device queues while they are
        // being completed.
        await base.StopAsync(cancellationToken);

        logger.LogInformation(
            "Closing device-specific print job command handling queues. New print job commands will not be handled"
        );

        // Complete all device-specific queues
        foreach (var deviceSpecificQueue in perDeviceQueues.Values)
        {
            // Complete the queue so no new commands can be inserted into the queues, existing printing commands are not killed
            deviceSpecificQueue.Channel.Writer.Complete();
        }

        // Wait for all device-specific queues to finish, they won't be deleted from the dictionary whatsoever
        var monitoringTasks = Task.WhenAll(perDeviceQueues.Values.Select(pdq => pdq.MonitoringTask));

        // Waiting can run past the host's shutdown token, because this await is not given that
        // token.
        try
        {
            await monitoringTasks;
        }
        catch (Exception)
        {
            // Doesn't really need an exception handling as exceptions that occur within the monitoring tasks are handled within the task
            // Could come here if the monitoring task gets cancelled by cancellationToken
            logger.LogError(
                monitoringTasks.Exception,
                "An error occured when waiting for print job command queue monitoring tasks to end, this doesn't necessarily mean an issue"
            );
        }
    }

    /// <summary>
    /// Entries are never removed, so one reader task stays alive for every device seen until the
    /// service stops.
    /// </summary>
    private record PerDeviceQueue(Channel<PrintJobCommand> Channel, Task MonitoringTask);
}
