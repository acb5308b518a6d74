/*
 * Drives one spooler update end to end and rolls it back when it fails. UpdateSpooler runs the
 * update pipeline on a fresh context. Success also requires that context to carry an integer
 * SpoolerPort on which the spooler passes a health check within three tries. On failure it copies
 * the PreviousVersionPath item into a new context as NextVersionPath and runs the rollback
 * pipeline with it. On success it deletes the previous job store if one was moved. Both pipelines
 * are singletons reused across calls, and each one's State is read after it runs.
 */
using System;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Pipeline;
using Pipeline.Context;
using Spooler.Client.Lifecycle;
using SpoolerUpdater.SpoolerLifecycle;
using SpoolerUpdater.Update;

namespace SpoolerUpdater;

internal class SpoolerUpdateExecutor : ISpoolerUpdateExecutor
{
    private readonly IFileSystem fileSystem;
    private readonly ILogger<SpoolerUpdateExecutor> logger;
    private readonly RollbackPipeline rollbackPipeline;
    private readonly ISpoolerState spoolerState;
    private readonly IOptionsMonitor<SpoolerUpdaterOptions> spoolerUpdaterOptions;
    private readonly UpdatePipeline updatePipeline;

    public SpoolerUpdateExecutor(
        UpdatePipeline updatePipeline,
        RollbackPipeline rollbackPipeline,
        ISpoolerState spoolerState,
        IFileSystem fileSystem,
        IOptionsMonitor<SpoolerUpdaterOptions> spoolerUpdaterOptions,
        ILogger<SpoolerUpdateExecutor> logger)
    {
        this.updatePipeline = updatePipeline;
        this.rollbackPipeline = rollbackPipeline;
        this.spoolerState = spoolerState;
        this.fileSystem = fileSystem;
        this.spoolerUpdaterOptions = spoolerUpdaterOptions;
        this.logger = logger;
    }

    public async Task<bool> UpdateSpooler()
    {
        logger.LogInformation("Starting spooler update");
        var updatePipelineContext = new PipelineContext();

        var updatedSuccessfully = await ExecuteUpdatePipeline(updatePipelineContext);
        if (!updatedSuccessfully)
        {
            // Without the previous version's path there is nothing to roll back to, so the
            // rollback pipeline is not run and the update is reported as failed.
            if (!updatePipelineContext.Items.TryGetValue("PreviousVersionPath", out var previousVersionPath))
            {
                logger.LogError("Cannot rollback because previous version path has not been set.");
                return false;
            }

            var rollbackPipelineContext = new PipelineContext();
            if (!rollbackPipelineContext.Items.TryAdd("NextVersionPath", previousVersionPath))
            {
                logger.LogError(
                    "Cannot rollback because the next version path could not be set to {NextVersionPath}.",
                    previousVersionPath);

                return false;
            }

            // The rollback outcome is only logged. UpdateSpooler still returns false after a
            // successful rollback, because the update itself did not take.
            await ExecuteRollbackPipeline(rollbackPipelineContext);
        }
        else
        {
            // Deletion problems are logged inside DeleteJobStore and do not change the true
            // result, so a successful update can still leave the old job store on disk.
            await DeleteJobStore(updatePipelineContext);
        }

        return updatedSuccessfully;
    }

    private Task<bool> DeleteJobStore(IPipelineContext context)
    {
        // No NewJobStorePath item means the job store was not moved, so there is nothing to delete
        // and this counts as success.
        if (!context.Items.TryGetValue("NewJobStorePath", out _))
        {
            return Task.FromResult(true);
        }

        if (!context.Items.TryGetValue("PreviousJobStorePath", out var oldJobStore) ||
            oldJobStore is not string oldJobStorePath)
        {
            logger.LogError(
                "Could not retrieve previous job store path from context. Old job store will not be deleted. You can clean it up manually");
            return Task.FromResult(false);
        }

        try
        {
            // A recursive delete removes the old store with all its contents. Any failure, such as
            // a missing directory or a locked file, is caught and turned into false.
            fileSystem.Directory.Delete(oldJobStorePath, true);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Old job store at {PreviousJobStorePath} could not be deleted. Manual cleanup is required", oldJobStorePath);
            return Task.FromResult(false);
        }

        return Task.FromResult(true);
    }

    private async Task ExecuteRollbackPipeline(IPipelineContext rollbackPipelineContext)
    {
        logger.LogDebug("Executing rollback pipeline");

        if (!await ExecutePipeline(rollbackPipeline, rollbackPipelineContext))
        {
            logger.LogError(
                "The update has NOT been rolled back. The current status of the installation could be corrupted.");
        }
        else
        {
            logger.LogInformation("The update has been successfully rolled back.");
        }
    }

    private async Task<bool> ExecuteUpdatePipeline(IPipelineContext updatePipelineContext)
    {
        logger.LogDebug("Executing update pipeline");

        if (!await ExecutePipeline(updatePipeline, updatePipelineContext))
        {
            logger.LogError("The update pipeline execution failed with state {PipelineState}.", updatePipeline.State);
            return false;
        }

        logger.LogInformation("The update pipeline execution finished successfully.");

        // A pipeline that finished without errors is not enough on its own. A missing or non-int
        // SpoolerPort item makes the update count as failed, which leads to rollback.
        if (!updatePipelineContext.Items.TryGetValue("SpoolerPort", out var spoolerPortObject) ||
            spoolerPortObject is not int spoolerPort)
        {
            logger.LogError(
                "Could not retrieve Spooler Port from the pipeline and thus cannot validate whether the Spooler is running.");
            return false;
        }

        return await HasSpoolerStarted(spoolerPort);
    }

    private async Task<bool> HasSpoolerStarted(int spoolerPort)
    {
        logger.LogInformation(
            "Waiting for Spooler to start with delay {RetryDelay} between individual tries. Will check Spooler's health on port {SpoolerPort}.",
            spoolerUpdaterOptions.CurrentValue.IsSpoolerRunningRetryDelay,
            spoolerPort);

        // Runs three checks, each with a fresh token that cancels after IsSpoolerRunningTimeout.
        // After every failed check, including the last, the loop waits IsSpoolerRunningRetryDelay.
        // With the 15-second default that adds up to 45 seconds of waiting before it gives up.
        for (var tryNum = 0; tryNum < 3; tryNum++)
        {
            logger.LogInformation("Checking if Spooler is running. Try number {TryNumber}.", tryNum);

            var spoolerRunningCheckCancellationToken =
                new CancellationTokenSource(spoolerUpdaterOptions.CurrentValue.IsSpoolerRunningTimeout).Token;
            if (await spoolerState.IsRunning(spoolerPort, spoolerRunningCheckCancellationToken))
            {
                logger.LogInformation("Spooler is running.");
                return true;
            }

            await Task.Delay(spoolerUpdaterOptions.CurrentValue.IsSpoolerRunningRetryDelay);
        }

        // The logged figure counts only the three delays, e.g. 3 × 15 = 45 with defaults, not the
        // time spent inside the checks.
        logger.LogError("Spooler has not started after {Seconds} seconds.",
            3 * spoolerUpdaterOptions.CurrentValue.IsSpoolerRunningRetryDelay.TotalSeconds);
        return false;
    }

    private async Task<bool> ExecutePipeline(Pipeline.Pipeline pipeline, IPipelineContext pipelineContext)
    {
        try
        {
            // With CancellationToken.None nothing here stops a pipeline midway. An exception it
            // throws becomes a false result rather than escaping UpdateSpooler.
            await pipeline.Execute(pipelineContext, CancellationToken.None);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Pipeline ended with an exception.");
            return false;
        }

        // CompletedWithSkippedSteps counts as success, so steps that do not cancel the pipeline on
        // error (such as the event-engine script migration) can fail without triggering rollback.
        return pipeline.State.IsSuccessful();
    }
}
