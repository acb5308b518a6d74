// Stand-in for the process-runner package that the registry doesn't serve: starts a process,
// collects its output lines, and completes with the exit code and run time (only what the
// spooler's AsyncProcessExecutor calls).
using System.Diagnostics;

namespace RunProcessAsTask
{
    public sealed class ProcessResults : IDisposable
    {
        public ProcessResults(Process process, TimeSpan runTime, string[] standardOutput, string[] standardError)
        {
            Process = process;
            ExitCode = process.ExitCode;
            RunTime = runTime;
            StandardOutput = standardOutput;
            StandardError = standardError;
        }

        public Process Process { get; }
        public int ExitCode { get; }
        public TimeSpan RunTime { get; }
        public string[] StandardOutput { get; }
        public string[] StandardError { get; }

        public void Dispose() => Process.Dispose();
    }

    public static class ProcessEx
    {
        /// <summary>
        /// Runs the process with redirected output. Cancellation kills the process tree and
        /// cancels the returned task.
        /// </summary>
        public static async Task<ProcessResults> RunAsync(ProcessStartInfo startInfo, CancellationToken cancellationToken = default)
        {
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            var standardOutput = new List<string>();
            var standardError = new List<string>();
            var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
            process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (standardOutput) standardOutput.Add(e.Data); };
            process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (standardError) standardError.Add(e.Data); };

            var stopwatch = Stopwatch.StartNew();
            try
            {
                process.Start();
            }
            catch
            {
                process.Dispose();
                throw;
            }

            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            try
            {
                // Also waits until both redirected streams reach their end.
                await process.WaitForExitAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                try { process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
                process.Dispose();
                throw;
            }

            stopwatch.Stop();
            return new ProcessResults(process, stopwatch.Elapsed, standardOutput.ToArray(), standardError.ToArray());
        }
    }
}
