/*
 * Manages per-user print queues on macOS by running the lpadmin, lpstat and lpoptions commands
 * through the async process executor. Each public method builds an argument list and passes it to
 * ExecuteQueueOperation. That method runs the command with a one-minute timeout and reports
 * success when the exit code is 0, and the caller then reads the output where it needs to. Queue
 * names pass through QueueNameHelpers together with the username, and listing keeps only the names
 * that start with that user's prefix, then strips it. New queues point back at this service over
 * IPP on localhost, using the port from the current job-receiving options.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Spooler.Options;
using Spooler.Processes.Async;

namespace Spooler.Queues.Management.OSX
{
    class OSXQueueManager : IQueueManager
    {
        /// <summary>
        /// Captures the text between single quotes after printer-info=, so printer-info='Front
        /// Desk' gives Front Desk.
        /// </summary>
        private static readonly Regex printerInfoWithQuotesRegex = new("printer-info='(.*?)'", RegexOptions.Compiled);
        /// <summary>
        /// Handles unquoted values. The lazy group stops at the first space, so "printer-info=Lab
        /// copier " gives only Lab, and a value at the very end of the output with no space after
        /// it does not match.
        /// </summary>
        private static readonly Regex printerInfoWithoutQuotesRegex = new("printer-info=(.*?) ", RegexOptions.Compiled);

        private readonly IAsyncProcessExecutor asyncProcessExecutor;
        private readonly IOptionsModifiedMonitor<JobReceivingOptions> jobReceivingOptionsMonitor;
        private readonly ILogger<OSXQueueManager> logger;

        public OSXQueueManager(IAsyncProcessExecutor asyncProcessExecutor, IOptionsModifiedMonitor<JobReceivingOptions> jobReceivingOptionsMonitor, ILogger<OSXQueueManager> logger)
        {
            this.asyncProcessExecutor = asyncProcessExecutor;
            this.jobReceivingOptionsMonitor = jobReceivingOptionsMonitor;
            this.logger = logger;
        }

        /// <summary>
        /// Creates and enables the queue. -D sets the display name, -p the user's queue name and -E
        /// enables it. -v points it at this service's IPP endpoint, -m everywhere selects the
        /// driverless IPP Everywhere model, and the option keeps the queue unshared. Returns false
        /// on a non-zero exit code or a timeout.
        /// </summary>
        public async Task<bool> DeployPrintQueue(string username, PrintQueueDescriptor printQueueDescriptor, CancellationToken cancellationToken)
        {
            var processStartInfo = CreateProcessStartInfoForCommand(
                "lpadmin",
                "-D", printQueueDescriptor.DisplayName,
                "-p", QueueNameHelpers.PrefixedQueueName(username, printQueueDescriptor.QueueName),
                "-E",
                "-v", BuildUriForQueue(printQueueDescriptor).ToString(),
                "-m", "everywhere",
                "-o", "printer-is-shared=false");

            var (queueCreationSucceeded, _) = await ExecuteQueueOperation(printQueueDescriptor.QueueName, processStartInfo, "Queue creation", cancellationToken);

            return queueCreationSucceeded;
        }

        /// <summary>
        /// Removes the user's queue with lpadmin -x and returns false on a non-zero exit code or a
        /// timeout.
        /// </summary>
        public async Task<bool> DeleteDeployedPrintQueue(string username, string queueName, CancellationToken cancellationToken)
        {
            var processStartInfo = CreateProcessStartInfoForCommand("lpadmin", "-x", QueueNameHelpers.PrefixedQueueName(username, queueName));

            var (deletionSucceeded, _) = await ExecuteQueueOperation(queueName, processStartInfo, "Queue deletion", cancellationToken);

            return deletionSucceeded;
        }

        /// <summary>
        /// Treats a zero exit code from lpstat -o for the user's queue as proof that the queue
        /// exists.
        /// </summary>
        public async Task<bool> IsPrintQueueDeployed(string username, string queueName, CancellationToken cancellationToken)
        {
            var processStartInfo = CreateProcessStartInfoForCommand("lpstat", "-o", QueueNameHelpers.PrefixedQueueName(username, queueName));

            var (printQueueExists, _) = await ExecuteQueueOperation(queueName, processStartInfo, "Check queue existence", cancellationToken);

            return printQueueExists;
        }

        public async Task<IEnumerable<PrintQueueDescriptor>> GetDeployedPrintQueues(string username, CancellationToken cancellationToken)
        {
            var processStartInfo = CreateProcessStartInfoForCommand("lpstat", "-p");

            // The empty queue name is used only in the log messages.
            var (printQueueExists, output) = await ExecuteQueueOperation("", processStartInfo, "Check queue existence", cancellationToken);

            if (!printQueueExists)
            {
                return Enumerable.Empty<PrintQueueDescriptor>();
            }

            // Each line is assumed to have the queue name as its second whitespace-separated word;
            // empty or shorter lines are skipped.
            var deployedPrintQueues = output
                .Split('\n')
                .Select(line => line.Split())
                .Where(words => words.Length > 1)
                .Select(words => words[1])
                .Where(queueName => queueName.StartsWith(QueueNameHelpers.QueuePrefix(username)))
                // trim prefix of the queue
                .Select(queueName => queueName[QueueNameHelpers.QueuePrefix(username).Length..])
                .Select(queue => new PrintQueueDescriptor { QueueName = queue })
                .ToList();

            // Makes one lpoptions call per queue, in sequence. DisplayName stays null when that
            // call fails or times out.
            foreach (var queue in deployedPrintQueues)
            {
                var printerDescription = await this.GetQueuePrinterInfo(username, queue.QueueName, cancellationToken);

                queue.DisplayName = printerDescription;
            }

            return deployedPrintQueues;
        }

        /// <summary>
        /// Reads the queue's options with lpoptions and takes the printer-info value, trying the
        /// quoted pattern first. Returns null when the command fails.
        /// </summary>
        private async Task<string?> GetQueuePrinterInfo(string username, string queueName, CancellationToken cancellationToken)
        {
            var processStartInfo = CreateProcessStartInfoForCommand("lpoptions", "-p", QueueNameHelpers.PrefixedQueueName(username, queueName));

            var (printQueueExists, output) = await ExecuteQueueOperation(queueName, processStartInfo, "Queue display name retrieval", cancellationToken);

            if (!printQueueExists)
            {
                return null;
            }

            string? OK(Regex regex)
            {
                var match = regex.Match(output);

                if (match.Groups.Count >= 2)
                {
                    return match.Groups[1].Value;
                }

                return null;
            }

            return OK(printerInfoWithQuotesRegex) ?? OK(printerInfoWithoutQuotesRegex);
        }

        /// <summary>
        /// Runs the command with a one-minute timeout and returns whether it exited with 0,
        /// together with its standard output. On a timeout or caller cancellation it logs and
        /// returns (false, null), because no result was received, and other exceptions propagate.
        /// Callers read the output only after success, when it is set.
        /// </summary>
        private async Task<(bool, string?)> ExecuteQueueOperation(string queueName, ProcessStartInfo processStartInfo, string queueOperation, CancellationToken cancellationToken)
        {
            ProcessResult? result = null;
            bool queueCreationSucceeded;

            try
            {
                logger.LogInformation("Starting process for {QueueOperation} operation {QueueName}", queueOperation, queueName);

                result = await asyncProcessExecutor.ExecuteProcess(processStartInfo, TimeSpan.FromMinutes(1), cancellationToken);

                queueCreationSucceeded = result.ExitCode == 0;

                if (queueCreationSucceeded)
                {
                    logger.LogInformation("{QueueOperation} operation for queue {QueueName} was successful. Took {TimeElapsed}", queueOperation, queueName, result.RunTime);
                }
                else
                {
                    logger.LogError("{QueueOperation} operation for queue {QueueName} failed", queueOperation, queueName);
                    // On a non-zero exit, both output streams are logged to show why the command
                    // failed.
                    LogProcessResult(result);
                }
            }
            catch (OperationCanceledException cancellation)
            {
                logger.LogError(cancellation, "{QueueOperation} operation for queue {QueueName} failed due to operation timeout", queueOperation, queueName);
                queueCreationSucceeded = false;
            }

            return (queueCreationSucceeded, result?.StandardOutput);
        }

        /// <summary>
        /// Each argument goes into ArgumentList separately, so a value with spaces, such as a
        /// display name, reaches the command as one argument without quoting. No window is shown.
        /// </summary>
        private static ProcessStartInfo CreateProcessStartInfoForCommand(string command, params string[] arguments)
        {
            var processStartInfo = new ProcessStartInfo
            {
                FileName = command,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            };

            foreach (var argument in arguments)
            {
                processStartInfo.ArgumentList.Add(argument);
            }

            return processStartInfo;
        }

        private void LogProcessResult(ProcessResult result)
        {
            // Newlines become "; " so that each stream is one log entry, for example a\nb is
            // logged as a; b.
            string standardOutput = result.StandardOutput.Replace("\n", "; ");
            string errorOutput = result.StandardError.Replace("\n", "; ");

            logger.LogError("The standard output of the process was {StandardOutput}", standardOutput);
            logger.LogError("The error output of the process was {ErrorOutput}", errorOutput);
        }

        private Uri BuildUriForQueue(PrintQueueDescriptor printQueueDescriptor)
        {
            return new UriBuilder
            {
                Scheme = "ipp",
                Host = "localhost",
                Port = this.jobReceivingOptionsMonitor.CurrentValue.IppPort,
                Path = printQueueDescriptor.QueueName
            }.Uri;
        }
    }
}
