/*
 * Runs the parser process over a 2D job's data to fill its print properties, then overlays the
 * properties read from the job headers. It depends on JobHeaderAnalysisStep having run first:
 * Validate needs JobInfo as a JobInfo2D plus JobPropertiesFromHeader, and the parser gets the job
 * languages that step stored. A failed parse is either tolerated or ends the step with
 * CancelPipelineOnError raised, depending on RejectJobWhenAnalysisFails.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Pipeline.Context;
using Pipeline.Steps;
using Spooler.Domain;
using Spooler.JobReception;
using Spooler.JobReception.Store;
using Spooler.Options;
using Spooler.ParserProcessWrapper;
using Spooler.ReceivingPipeline;
using Spooler.ReceivingPipeline.Steps;

namespace Spooler.ReceivingPipeline.Steps
{
    internal class JobAnalysisStep : PipelineStep
    {
        private readonly JobReceivingOptions jobReceivingOptions;
        private readonly IJobReceptionCache jobReceptionCache;
        private readonly IParserProcess parserProcessRunner;

        private JobInfo2D jobInfo;

        private PrintJobPropertiesFromHeaders jobPropertiesFromHeader;

        public JobAnalysisStep(
            IJobReceptionCache jobReceptionCache,
            IParserProcess parserProcessRunner,
            IOptions<JobReceivingOptions> jobReceivingOptions,
            ILogger<JobAnalysisStep> logger)
            : base(logger)
        {
            this.jobReceptionCache = jobReceptionCache;
            this.parserProcessRunner = parserProcessRunner;

            this.jobReceivingOptions = jobReceivingOptions.Value;
        }

        /// <summary>
        /// Starts false and is switched to true only on the reject path below; nothing here sets it
        /// back.
        /// </summary>
        public override bool CancelPipelineOnError { get; protected set; }

        protected override bool Validate(IPipelineContext context)
        {
            return context.TryGetKeyAndCheckType("JobInfo", out jobInfo) && context.TryGetKeyAndCheckType("JobPropertiesFromHeader", out jobPropertiesFromHeader);
        }

        protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            var jobInfoCached = jobInfo;

            // With NO_RENDERING the parser is not started, and the existing properties get the
            // header overlay as they are.
            if (jobReceivingOptions.JobAnalysisResolution != Resolution.NO_RENDERING)
            {
                // Color analysis is skipped if either flag is set; for example, ForceBw false with
                // IsBw true still skips it.
                var skipColorAnalysis = jobPropertiesFromHeader.ForceBw || jobPropertiesFromHeader.IsBw;

                logger.LogInformation("Starting parser process for job analysis, color analysis will be skipped {SkipColorAnalysis}", skipColorAnalysis);

                var properties = await parserProcessRunner.AnalyzeJob(
                    jobReceptionCache.GetJobDataPath(jobInfo.Id),
                    jobInfoCached.Properties.JobLanguages,
                    cancellationToken,
                    skipColorAnalysis: skipColorAnalysis);

                if (properties != null) // successfuly got any job properties
                {
                    jobInfoCached.Properties = properties;
                }
                else // handle case when parser did not return any job properties
                {
                    // Returning false with CancelPipelineOnError now true fails the step. Without
                    // this option the step only logs and continues with the properties already on
                    // the job.
                    if (jobReceivingOptions.RejectJobWhenAnalysisFails)
                    {
                        logger.LogError("Job analysis failed or did not complete in time. Since RejectJobWhenAnalysisFails is configured, the receiving pipeline is being terminated");

                        CancelPipelineOnError = true;
                        return false;
                    }

                    logger.LogWarning("Parser returned empty job properties that means that the parsing most probably failed unexpectedly");
                }
            }
            else
            {
                logger.LogInformation("Job analysis is turned off, creating default print job properties");
            }

            // apply properties read from job headers
            jobInfoCached.Properties.Apply(jobPropertiesFromHeader);

            // Every path that reaches here has had the header values applied, so the logged
            // properties are the final ones.
            logger.LogInformation("Job analyzed with following job properties {@PrintJobProperties}", jobInfo.Properties);

            return true;
        }
    }
}
