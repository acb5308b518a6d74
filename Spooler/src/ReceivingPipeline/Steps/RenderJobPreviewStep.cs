/*
 * Renders a preview for a 2D job through the parser process. It passes the cached data path, the
 * image data path, the job languages and the preview resolution. Validate succeeds only for a
 * JobInfo2D, and the step's outcome is the bool the renderer returns.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Pipeline.Context;
using Pipeline.Steps;
using Spooler.Domain;
using Spooler.JobReception.Store;
using Spooler.Options;
using Spooler.ParserProcessWrapper;

namespace Spooler.ReceivingPipeline.Steps
{
    public class RenderJobPreviewStep : PipelineStep
    {
        private readonly JobReceivingOptions jobReceivingOptions;
        private readonly IJobReceptionCache jobReceptionCache;
        private readonly IParserProcess parserProcess;

        private JobInfo2D jobInfo;

        public RenderJobPreviewStep(IJobReceptionCache jobReceptionCache, IParserProcess parserProcess, IOptions<JobReceivingOptions> jobReceivingOptions, ILogger<RenderJobPreviewStep> logger) : base(logger)
        {
            this.jobReceptionCache = jobReceptionCache;
            this.parserProcess = parserProcess;

            this.jobReceivingOptions = jobReceivingOptions.Value;
        }

        protected override bool Validate(IPipelineContext context)
        {
            return context.TryGetKeyAndCheckType("JobInfo", out jobInfo);
        }

        protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            var jobId = jobInfo.Id;

            logger.LogInformation("Rendering a preview for job {JobId}", jobId);

            // JobLanguages comes from JobHeaderAnalysisStep, which is why the cloud chain runs
            // header analysis before this step. PreviewResolution goes through ToNonZeroDpi before
            // it is passed on.
            var rendered = await parserProcess.RenderJobPreview(
                jobReceptionCache.GetJobDataPath(jobId),
                jobReceptionCache.GetJobImageDataPath(jobId),
                jobInfo.Properties.JobLanguages,
                jobReceivingOptions.PreviewResolution.ToNonZeroDpi(),
                cancellationToken);

            return rendered;
        }
    }
}
