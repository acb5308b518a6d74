/*
 * Copies a received job's data stream from the reception cache into the job store, then stores its
 * preview image from the cache's image path, keyed by the id of the JobInfo in the context. When
 * the pipeline ends unsuccessfully, PostExecute undoes the reception: it clears the job from the
 * reception cache and deletes the stored preview.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline;
using Pipeline.Context;
using Pipeline.Steps;
using Spooler.Domain;
using Spooler.JobReception.Store;
using TorleTec.Logging.Keywords;

namespace Spooler.ReceivingPipeline.Steps;

public class SaveJobDataStep : PipelineStep
{
    private readonly IJobReceptionCache jobReceptionCache;
    private readonly IJobStore jobStore;

    public override bool CancelPipelineOnError { get; protected set; } = true;

    public SaveJobDataStep(IJobReceptionCache jobReceptionCache, IJobStore jobStore, ILogger<SaveJobDataStep> logger) :
        base(logger)
    {
        this.jobReceptionCache = jobReceptionCache;
        this.jobStore = jobStore;
    }

    /// <summary>
    /// Only checks that the key exists; Execute additionally requires the value to be a JobInfo.
    /// </summary>
    protected override bool Validate(IPipelineContext context)
    {
        return context.Items.ContainsKey("JobInfo");
    }

    protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
    {
        if (!context.Items.TryGetValue("JobInfo", out object result) || result is not JobInfo jobInfo)
        {
            return false;
        }

        logger.LogDebug("Saving job data for job with GUID {@JobGuid}. {LogId}", jobInfo.Id, LogId.SpoolerJobIntoDatabase);
        // The data stream stays open until the method returns, so it covers both store calls.
        await using var jobData = await jobReceptionCache.GetJobData(jobInfo.Id, cancellationToken);
        // When the data cannot be saved, the preview is not stored either.
        if (!await jobStore.SaveJobData(jobInfo.Id, jobData, cancellationToken))
        {
            logger.LogError("Could not save job data to job store");
            return false;
        }

        await jobStore.SaveJobPreview(jobInfo.Id, jobReceptionCache.GetJobImageDataPath(jobInfo.Id), cancellationToken);
        return true;
    }

    public override async Task<bool> PostExecute(IPipelineContext context, PipelineState pipelineState, CancellationToken cancellationToken)
    {
        // A successful pipeline leaves everything in place, and PostExecute reports success.
        bool success = pipelineState.IsSuccessful();
        if (!success)
        {
            success = await ClearStoredPrintJob(context, cancellationToken);
        }

        return success;
    }

    /// <summary>
    /// Returns false without deleting anything when the context has no JobInfo.
    /// </summary>
    private async Task<bool> ClearStoredPrintJob(IPipelineContext context, CancellationToken cancellationToken)
    {
        if (!context.Items.TryGetValue("JobInfo", out object result) || result is not JobInfo jobInfo)
        {
            return false;
        }

        // Both deletions are attempted even when the first fails; the result is true only when
        // both succeed.
        var success = true;
        logger.LogInformation("Deleting print job data with GUID {@JobGuid} during pipeline step revert", jobInfo.Id);
        if (!await jobReceptionCache.ClearJob(jobInfo.Id, cancellationToken))
        {
            logger.LogError("Print job with GUID {@JobGuid} could not be deleted during pipeline step revert", jobInfo.Id);
            success = false;
        }
        logger.LogInformation("Deleting print job preview with GUID {@JobGuid} during pipeline step revert", jobInfo.Id);
        if (!await jobStore.DeleteJobPreview(jobInfo.Id, cancellationToken))
        {
            logger.LogError("Print job preview with GUID {@JobGuid} could not be deleted during pipeline step revert", jobInfo.Id);
            success = false;
        }
        return success;
    }
}
