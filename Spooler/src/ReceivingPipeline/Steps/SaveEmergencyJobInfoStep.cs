/*
 * Saves job info for an emergency job the same way as the base step, but first flags the JobInfo
 * taken from the context for synchronization so the stored record carries that flag.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Spooler.Domain;
using Spooler.JobReception.Store;
using TorleTec.Logging.Keywords;

namespace Spooler.ReceivingPipeline.Steps;

internal class SaveEmergencyJobInfoStep : SaveJobInfoStep
{
    public SaveEmergencyJobInfoStep(IJobStore jobStore, ILogger<SaveJobInfoStep> logger) : base(jobStore, logger)
    {
    }

    protected override Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
    {
        // Without a JobInfo under "JobInfo" the base save is skipped entirely and the step reports
        // failure.
        if (context.Items.TryGetValue("JobInfo", out object result))
        {
            if (result is JobInfo jobInfo)
            {
                logger.LogDebug("Saving emergency print job info for job with GUID {@JobGuid}. {LogId}", jobInfo.Id,
                    LogId.SpoolerJobIntoDatabase);
                jobInfo.NeedsSynchronization = true; // Api does not know about the emergency job, we need to synchronize
                return base.Execute(context, cancellationToken);
            }
        }

        return Task.FromResult(false);
    }
}
