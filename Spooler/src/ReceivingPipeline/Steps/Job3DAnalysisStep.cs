/*
 * Parses a 3D job's stored data with the 3D parser and replaces the job's properties with the
 * result. Validate succeeds only when the context's JobInfo is a JobInfo3D. Execute gives the
 * parser the cached data path and image data path for the job's Id and reports success once the
 * parse returns.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;
using Spooler.Domain;
using Spooler.JobReception.Store;
using Spooler.ReceivingPipeline.Parser3D;

namespace Spooler.ReceivingPipeline.Steps
{
    public class Job3DAnalysisStep : PipelineStep
    {
        private readonly IJobReceptionCache jobReceptionCache;

        private readonly IParser3D parser3D;

        private JobInfo3D jobInfo;

        public Job3DAnalysisStep(
            IJobReceptionCache jobReceptionCache,
            IParser3D parser3D,
            ILogger<Job3DAnalysisStep> logger)
            : base(logger)
        {
            this.jobReceptionCache = jobReceptionCache;
            this.parser3D = parser3D;
        }

        /// <summary>
        /// Never set in this class, so it stays false.
        /// </summary>
        public override bool CancelPipelineOnError { get; protected set; }

        protected override bool Validate(IPipelineContext context)
        {
            return context.TryGetKeyAndCheckType("JobInfo", out jobInfo);
        }

        protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            // JobInfo3D derives from JobInfo, so JobInfo is a class and this local is the same
            // object. The assignment below therefore updates the JobInfo held in the context.
            var parametersCache = jobInfo;

            var printProperties = await parser3D.Parse(
                jobReceptionCache.GetJobDataPath(jobInfo.Id),
                jobReceptionCache.GetJobImageDataPath(jobInfo.Id),
                cancellationToken);

            parametersCache.Properties = printProperties;

            logger.LogInformation("Job analyzed with following job properties {@PrintJobProperties3D}", jobInfo.Properties);

            return true;
        }
    }
}
