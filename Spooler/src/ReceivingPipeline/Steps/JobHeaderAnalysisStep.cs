/*
 * Reads the start of a 2D job from the reception cache and derives its job languages and header
 * print properties. Execute stores the languages in JobInfo.Properties.JobLanguages and publishes
 * the header properties under "JobPropertiesFromHeader" for JobAnalysisStep. When the headers
 * force black and white, it also writes that into the job's finishing options.
 * CancelPipelineOnError starts true for this step.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Pipeline.Context;
using Pipeline.Steps;
using Spooler.Domain;
using Spooler.JobReception.Store;
using Spooler.Options;
using Spooler.ReceivingPipeline;
using Spooler.ReceivingPipeline.Internal;
using Spooler.ReceivingPipeline.Steps;

namespace Spooler.ReceivingPipeline.Steps
{
    public class JobHeaderAnalysisStep : PipelineStep
    {
        private readonly IJobHeaderAnalyzer jobHeaderAnalyzer;
        private readonly JobReceivingOptions jobReceivingOptions;
        private readonly IJobReceptionCache jobReceptionCache;

        private JobInfo2D jobInfo;

        public override bool CancelPipelineOnError { get; protected set; } = true;

        public JobHeaderAnalysisStep(
            IJobReceptionCache jobReceptionCache,
            IJobHeaderAnalyzer jobHeaderAnalyzer,
            IOptions<JobReceivingOptions> jobReceivingOptions,
            ILogger<JobHeaderAnalysisStep> logger) : base(logger)
        {
            this.jobReceptionCache = jobReceptionCache;
            this.jobHeaderAnalyzer = jobHeaderAnalyzer;
            this.jobReceivingOptions = jobReceivingOptions.Value;
        }

        protected override bool Validate(IPipelineContext context)
        {
            return context.TryGetKeyAndCheckType("JobInfo", out jobInfo);
        }

        protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            logger.LogInformation("Starting job header analysis step for job {JobGuid}", jobInfo.Id);

            // get the job header bytes
            using var jobHeader = await jobReceptionCache.GetJobHeader(jobInfo.Id, jobReceivingOptions.HeaderAnalysisBufferSize, cancellationToken);
            // The header is requested with HeaderAnalysisBufferSize and disposed at the end of
            // Execute by the using declaration. ToList enumerates the languages once, so the same
            // list is stored on the job and passed to GetProperties.
            var jobLanguages = jobHeaderAnalyzer.GetLanguages(jobHeader.Memory, jobReceivingOptions.LprEncoding, jobReceivingOptions.DefaultJobLanguage).ToList();

            var jobInfo2D = jobInfo;
            // JobAnalysisStep and RenderJobPreviewStep later pass these languages to the parser
            // process.
            jobInfo2D.Properties.JobLanguages = jobLanguages;

            logger.LogInformation("Detected job languages {@JobLanguages} for job {JobGuid}", jobLanguages, jobInfo.Id);

            // read print job properties from headers
            var jobProperties = jobHeaderAnalyzer.GetProperties(jobHeader.Memory, jobLanguages, jobReceivingOptions.LprEncoding);

            logger.LogInformation("Detected finishing options {@PrintJobPropertiesFromHeaders} for job {JobGuid}", jobProperties, jobInfo.Id);

            ApplyFinishingOptions(jobInfo, jobProperties);

            context.Items["JobPropertiesFromHeader"] = jobProperties;

            return true;
        }

        /// <summary>
        /// Only a true ForceBw changes anything: a missing FinishingOptions is replaced by a new
        /// default instance, and a copy with ForceBw set replaces the job's value. With ForceBw
        /// false the existing finishing options stay as they are, including any ForceBw already on
        /// them.
        /// </summary>
        private void ApplyFinishingOptions(JobInfo job, PrintJobPropertiesFromHeaders propertiesFromHeaders)
        {
            if (!propertiesFromHeaders.ForceBw)
            {
                return;
            }

            logger.LogInformation("Overriding the force black and white finishing option for received job");

            FinishingOptions finishingOptions = job.FinishingOptions;
            if (finishingOptions == null)
            {
                finishingOptions = new FinishingOptions();
            }

            job.FinishingOptions = finishingOptions with
            {
                ForceBw = propertiesFromHeaders.ForceBw
            };
        }
    }
}
