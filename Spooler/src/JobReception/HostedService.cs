/*
 * Base class for background services. StartAsync runs ExecuteAsync with a token linked to the
 * host's token, and StopAsync cancels that work and waits until it ends or the host's stop token
 * fires.
 */
using Microsoft.Extensions.Hosting;
using System.Threading.Tasks;

namespace Spooler.JobReception;

public abstract class HostedService : IHostedService
{
    private CancellationTokenSource? cancelationTokenSource;
    private Task? executingTask;

    protected abstract Task ExecuteAsync(CancellationToken cancellationToken);

    public Task StartAsync(CancellationToken cancellationToken)
    {
        cancelationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        executingTask = ExecuteAsync(cancelationTokenSource.Token);

        // Returning the task only when it has already finished lets an immediate failure reach
        // startup without waiting on long-running work.
        return executingTask.IsCompleted ? executingTask : Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        if (executingTask == null)
        {
            return;
        }

        cancelationTokenSource!.Cancel();

        await Task.WhenAny(executingTask, Task.Delay(-1, cancellationToken)).ConfigureAwait(false);

        cancellationToken.ThrowIfCancellationRequested();
    }
}
