/*
 * Runs an external process asynchronously and packs its exit code, run time and joined output
 * streams into an immutable ProcessResult.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.Processes.Async
{
    class AsyncProcessExecutor : IAsyncProcessExecutor
    {
        public async Task<ProcessResult> ExecuteProcess(ProcessStartInfo startInfo, TimeSpan timeout, CancellationToken cancellationToken)
        {
            // The run is cancelled by whichever comes first, the timeout or the caller's token, so
            // a one-minute timeout stops a hung command even if the caller never cancels.
            using var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(new CancellationTokenSource(timeout).Token, cancellationToken);
            using var result = await RunProcessAsTask.ProcessEx.RunAsync(startInfo, cancellationTokenSource.Token);

            // Output lines are joined with \n, so callers split on \n to get the lines back.
            return new ProcessResult(result.ExitCode, result.RunTime, string.Join("\n", result.StandardOutput), string.Join("\n", result.StandardError));
        }
    }

    public sealed class ProcessResult
    {
        public ProcessResult(int exitCode, TimeSpan runTime, string standardOutput, string standardError)
        {
            ExitCode = exitCode;
            RunTime = runTime;
            StandardOutput = standardOutput;
            StandardError = standardError;
        }

        public int ExitCode { get; }

        public TimeSpan RunTime { get; }

        public string StandardOutput { get; }

        public string StandardError { get; }
    }
}
