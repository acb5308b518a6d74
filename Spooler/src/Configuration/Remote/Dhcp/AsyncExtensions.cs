/*
 * Lets a task that takes no token be awaited with one; when the token fires first the wait ends
 * with OperationCanceledException, but the underlying task itself keeps running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.Configuration.Remote.Dhcp;

public static class AsyncExtensions
{
    public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
    {
        var tcs = new TaskCompletionSource<bool>();

        // Disposing the registration on exit stops the callback from outliving the wait. A token
        // that is already cancelled runs the callback at once.
        await using var registration = cancellationToken.Register(s => ((TaskCompletionSource<bool>)s!).TrySetResult(true), tcs);

        if (task != await Task.WhenAny(task, tcs.Task))
        {
            throw new OperationCanceledException("The operation has been cancelled by a cancellation token", cancellationToken);
        }

        return await task;
    }
}
