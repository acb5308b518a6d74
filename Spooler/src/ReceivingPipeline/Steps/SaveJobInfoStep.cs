/*
 * Persists the JobInfo found in the context to the job store and, when the pipeline finishes
 * unsuccessfully, deletes that record again by its id. Execute returns the store's success flag.
 * PostExecute returns true for a successful pipeline and otherwise returns the outcome of the
 * deletion.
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

internal class SaveJobInfoStep : PipelineStep
{
    private readonly IJobStore jobStore;

    public override bool CancelPipelineOnError { get; protected set; } = true;

    public SaveJobInfoStep(IJobStore jobStore, ILogger<SaveJobInfoStep> logger) : base(logger)
    {
        this.jobStore = jobStore;
    }

    /// <summary>
    /// Only requires the "JobInfo" key; a value of another type passes here but makes Execute
    /// return false.
    /// </summary>
    protected override bool Validate(IPipelineContext context)
    {
        return context.Items.ContainsKey("JobInfo");
    }

    protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
    {
        if (context.Items.TryGetValue("JobInfo", out object result) && result is JobInfo jobInfo)
        {
            logger.LogDebug("Saving job info for job with GUID {@JobGuid}. {LogId}", jobInfo.Id,
                LogId.SpoolerJobIntoDatabase);
            return await StoreJobInfo(jobInfo, cancellationToken);
            
        }

        return false;
    }

    /// <summary>
    /// Only a successful save is logged; the store's result is returned unchanged.
    /// </summary>
    private async Task<bool> StoreJobInfo(JobInfo jobInfo, CancellationToken cancellationToken)
    {
        bool success = await jobStore.SaveJobInfo(jobInfo, cancellationToken);
        if (success)
        {
            logger.LogInformation("Successfully saved job info {@JobInfo}. {LogId}", jobInfo, LogId.SpoolerReceiveJob);
        }

        return success;
    }

    public override async Task<bool> PostExecute(IPipelineContext context, PipelineState pipelineState, CancellationToken cancellationToken)
    {
        // Rollback runs only for an unsuccessful pipeline state; otherwise the step reports
        // success without touching the store.
        bool success = pipelineState.IsSuccessful();
        if (!success)
        {
            success = await DeleteJobInfo(context, cancellationToken);
        }

        return success;
    }

    private async Task<bool> DeleteJobInfo(IPipelineContext context, CancellationToken cancellationToken)
    {
        // With no JobInfo there is no id to delete, so the rollback reports failure.
        if (!context.Items.TryGetValue("JobInfo", out object result) || result is not JobInfo jobInfo)
        {
            return false;
        }

        // A failed delete is logged as a warning and reported as false.
        if(!await jobStore.DeleteJobInfo(jobInfo.Id, cancellationToken))
        {
            logger.LogWarning("Print job info for job with GUID {JobGuid} could not be deleted after pipeline failure", jobInfo.Id);
            return false;
        }
        
        logger.LogInformation("Deleted print job info for job with GUID {JobGuid} because the pipeline failed", jobInfo.Id);
        return true;
    }
}
