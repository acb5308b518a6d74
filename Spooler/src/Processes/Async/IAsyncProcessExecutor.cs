/*
 * Runs a process from a ProcessStartInfo asynchronously, bounded by both a timeout and a
 * cancellation token, and returns a ProcessResult.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.Processes.Async
{
    public interface IAsyncProcessExecutor
    {
        Task<ProcessResult> ExecuteProcess(ProcessStartInfo startInfo, TimeSpan timeout, CancellationToken cancellationToken);
    }
}
