/*
 * Races a task against a timeout or another task and returns true when the task finishes first.
 */
namespace Spooler.JobReception;

internal static class TaskExtensions
{
    public static async Task<bool> Before(this Task task, TimeSpan timeout)
    {
        // An infinite timeout just awaits the task.
        if (timeout != Timeout.InfiniteTimeSpan)
            return await Before(task, Task.Delay(timeout)).ConfigureAwait(false);

        await task.ConfigureAwait(false);
        return true;
    }

    internal static async Task<bool> Before(this Task task, Task other)
    {
        return await Task.WhenAny(task, other).ConfigureAwait(false) == task;
    }
}
