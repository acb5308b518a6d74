/*
 * Wraps an unbounded channel as the in-memory hand-off between the SignalR handler that writes a
 * command and the hosted service that reads it.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using WelsaRio.Api.JobService.Models;
using Spooler.JobServiceCommunication.Commands.Descriptors;

namespace Spooler.JobServiceCommunication.Commands.Handling;

internal class CommandHandlingQueue<T> : ICommandHandlingQueue<T>
    where T : Command
{
    private readonly Channel<T> queue;

    public CommandHandlingQueue()
    {
        // Unbounded, so writes never wait for space; the writer is never completed, so ReadAsync
        // waits until a command arrives or the token is cancelled.
        queue = Channel.CreateUnbounded<T>();
    }
    
    public async ValueTask EnqueueCommandForProcessing(T command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        await queue.Writer.WriteAsync(command, cancellationToken);
    }

    public async ValueTask<T> DequeueCommandForProcessing(CancellationToken cancellationToken)
    {
        return await queue.Reader.ReadAsync(cancellationToken);
    }
}
