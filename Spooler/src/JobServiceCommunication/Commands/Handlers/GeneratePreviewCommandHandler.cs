/*
 * Answers a preview request for a stored job by sending a PNG preview to the job service. Handle
 * first checks the job store for a cached preview and sends it if found. Otherwise
 * TryGeneratePreview renders into a path taken from the reception cache, using the parser process
 * for 2D jobs or the 3D parser for 3D jobs. Handle then saves that file to the store and reads it
 * back before sending. Failures after the job info lookup are logged and turned into false.
 */
using Spooler.JobReception.Store;
using Spooler.Options;
using Spooler.ParserProcessWrapper;
using Spooler.ReceivingPipeline.Parser3D;
using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Rest;
using System;
using System.Threading;
using System.Threading.Tasks;
using Spooler.Domain;

namespace Spooler.JobServiceCommunication.Commands.Handlers;

public class GeneratePreviewCommandHandler : ICommandHandler<GeneratePreviewCommand>
{
    private readonly IJobReceptionCache jobReceptionCache;
    private readonly IJobService        jobService;
    private readonly IJobStore          jobStore;
    private readonly ILogger<GeneratePreviewCommandHandler> logger;
    /// <summary>
    /// Read once from IOptions at construction, so this instance does not see later option changes.
    /// </summary>
    private readonly JobReceivingOptions                    options;
    private readonly IParser3D                              parser3D;
    private readonly IParserProcess                         parserProcess;

    public GeneratePreviewCommandHandler(IParserProcess                                 parserProcess,
                                         IParser3D parser3D,
                                         IJobService                                    jobService,
                                         IJobStore                                      jobStore,
                                         IJobReceptionCache                             jobReceptionCache,
                                         IOptions<JobReceivingOptions>                  options,
                                         ILogger<GeneratePreviewCommandHandler>         logger)
    {
        this.parserProcess      = parserProcess;
        this.parser3D           = parser3D;
        this.jobService         = jobService;
        this.jobStore           = jobStore;
        this.jobReceptionCache  = jobReceptionCache;
        this.options            = options.Value;
        this.logger             = logger;
    }

    public async Task<bool> Handle(GeneratePreviewCommand command, CancellationToken cancellationToken)
    {
        logger.LogInformation("Received generate job preview command for job {JobGuid}", command.JobId);
        var jobId   = command.JobId;

        var jobInfo = await jobStore.GetJobInfo(jobId, cancellationToken);
        if (jobInfo == null)
        {
            logger.LogError("Retrieved invalid job info from job store for job with GUID {JobGuid} from file", jobId);
            return false;
        }

        try
        {
            // C# skips disposal when the value is null, so this declaration can come before the
            // null check.
            await using var cachedJobPreview = await jobStore.GetJobPreview(jobId, cancellationToken);
            if (cachedJobPreview != null)
            {
                logger.LogInformation("Job preview found in cache, skipping rendering");
                await jobService.SendJobPreviewAsync(jobId, cachedJobPreview, PreviewImageType.Png, cancellationToken);
                return true;
            }

            logger.LogInformation("Job preview was not found in cache, it will be generated");
            // Returns the preview file path on success, or null when the paths are unavailable or
            // rendering fails; an empty or whitespace result is also treated as failure.
            var jobPreview = await TryGeneratePreview(jobId, jobInfo, cancellationToken);
            if (string.IsNullOrWhiteSpace(jobPreview))
            {
                return false;
            }

            // The rendered file is handed to the store by path, and the send below reads the
            // stored copy, so fresh and cached previews both go out through GetJobPreview.
            var succeeded = await jobStore.SaveJobPreview(jobId, jobPreview, cancellationToken);
            if (!succeeded)
            {
                logger.LogError("Job preview could not be stored");
                return false;
            }

            await using var jobImageDataStream = await jobStore.GetJobPreview(jobId, cancellationToken);
            await jobService.SendJobPreviewAsync(jobId, jobImageDataStream, PreviewImageType.Png, cancellationToken);
            return true;
        }
        catch (HttpOperationException e)
        {
            // Caught ahead of the general Exception clause so that HTTP failures get their own log
            // message.
            logger.LogError(e, "Failed to send job preview to Job Service");
            return false;
        }
        catch (Exception e)
        {
            // Any other exception, including cancellation, also ends in false.
            logger.LogError(e, "Error occurred when handling the generate job preview command");
            return false;
        }
    }

     /// <summary>
     /// Renders the preview for one job into the file path that the reception cache assigns, and
     /// returns that path or null.
     /// </summary>
     private async Task<string?> TryGeneratePreview(Guid jobId, JobInfo jobInfo, CancellationToken cancellationToken)
    {
        string pathToJob;
        string pathToPreview;

        try
        {
            // Only an IOException from these two lookups is handled here; any other exception goes
            // to Handle's general catch.
            pathToJob = jobReceptionCache.GetJobDataPath(jobId);
            pathToPreview = jobReceptionCache.GetJobImageDataPath(jobId);
        }
        catch (System.IO.IOException e)
        {
            logger.LogError(e, "Either job data or path to preview was not accessible from the local job cache/job store");
            return null;
        }

        if (jobInfo is JobInfo2D jobInfo2D)
        {
            logger.LogInformation("Starting preview rendering process for {JobGuid}", jobId);
            // 2D jobs go through the parser process with the job's languages and the configured
            // preview resolution, which passes through ToNonZeroDpi before use.
            var previewJson = await parserProcess.RenderJobPreview(pathToJob, pathToPreview, jobInfo2D.Properties.JobLanguages, options.PreviewResolution.ToNonZeroDpi(), cancellationToken);
            // The parser process reports only success or failure; the output location is the
            // pathToPreview passed above.
            if (!previewJson)
            {
                logger.LogWarning("Rendering of the job preview failed");
                return null;
            }
        }
        if(jobInfo is JobInfo3D jobInfo3D)
        {
            logger.LogInformation("Starting preview rendering process for {JobGuid}", jobId);
            // The 3D parser signals failure by returning null; the non-null value is used for
            // nothing but this check.
            var final3DImage = await parser3D.Parse(pathToJob, pathToPreview, cancellationToken);
            if (final3DImage == null)
            {
                logger.LogWarning("Rendering of the 3D job preview failed");
                return null;
            }
        }

        return pathToPreview;
    }
}
