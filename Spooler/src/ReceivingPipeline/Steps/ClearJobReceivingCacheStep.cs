/*
 * Removes a received job's entries from the job reception cache. Validate picks up the JobInfo
 * from the context, and Execute passes its Id to the cache. A warning is logged when nothing could
 * be removed, and the cache's result becomes the step's outcome.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;
using Spooler.Domain;
using Spooler.JobReception.Store;

namespace Spooler.ReceivingPipeline.Steps
{

    public class ClearJobReceivingCacheStep : PipelineStep
    {
        private readonly IJobReceptionCache jobReceptionCache;

        private JobInfo jobInfo;

        public ClearJobReceivingCacheStep(IJobReceptionCache jobReceptionCache, ILogger<ClearJobReceivingCacheStep> logger) : base(logger)
        {
            this.jobReceptionCache = jobReceptionCache;
        }

        protected override bool Validate(IPipelineContext context)
        {
            return context.TryGetKeyAndCheckType("JobInfo", out jobInfo);
        }

        protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            var jobId = jobInfo.Id;

            logger.LogInformation("Cleaning up job reception cache for print job with GUID {JobGuid}", jobId);

            var removed = await jobReceptionCache.ClearJob(jobId, cancellationToken);
            // A false result fails the step; this class leaves CancelPipelineOnError at the base
            // default.
            if (!removed)
            {
                logger.LogWarning("Print job data or preview for job with GUID {JobGuid} could not be deleted", jobId);
            }

            return removed;
        }
    }
}
