/*
 * Uploads a received job's data stream from the reception cache to the remote spooler service,
 * authenticated with the access token from the context. Validate copies "JobInfo" and
 * "AccessToken" from the context into instance fields that Execute then reads, so Validate must
 * succeed before Execute runs on the same instance.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;
using WelsaRio.Api.Spooler;
using WelsaRio.Api.Spooler.Models;
using Spooler.Domain;
using Spooler.JobReception.Store;

namespace Spooler.ReceivingPipeline.Steps;

internal class SendJobDataStep : PipelineStep
{
    private readonly IJobReceptionCache jobReceptionCache;
    private readonly ISpooler spooler;

    private string accessToken;
    private JobInfo jobInfo;

    public override bool CancelPipelineOnError { get; protected set; } = true;

    public SendJobDataStep(IJobReceptionCache jobReceptionCache, ISpooler spooler,
        ILogger<SendJobDataStep> logger) : base(logger)
    {
        this.jobReceptionCache = jobReceptionCache;
        this.spooler = spooler;
    }

    /// <summary>
    /// Both keys must be present with the expected types; the second lookup runs only if the first
    /// succeeds.
    /// </summary>
    protected override bool Validate(IPipelineContext context)
    {
        return context.TryGetKeyAndCheckType("JobInfo", out jobInfo) &&
               context.TryGetKeyAndCheckType("AccessToken", out accessToken);
    }

    protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
    {
        var jobId = jobInfo.Id;
        try
        {
            await SendJobData(jobId, accessToken, cancellationToken);
        }
        catch (Microsoft.Rest.HttpOperationException ex)
        {
            logger.LogError(ex, "Print job data for job with GUID {JobGuid} could not be sent to the remote Spooler",
                jobId);
            return false;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Print job data for job with GUID {JobGuid} could not be sent to the remote Spooler because on an unexpected error",
                jobId);
            return false;

        }

        return true;
    }

    private async Task SendJobData(Guid jobId, string token, CancellationToken cancellationToken)
    {
        logger.LogInformation("Sending print job data for job with GUID {JobGuid} to Server Spooler", jobId);
        // The cached stream is disposed only after the upload call completes.
        await using var jobDataStream = await jobReceptionCache.GetJobData(jobId, cancellationToken);
        await spooler.WithToken(token).SendPrintJobDataAsync(jobId, jobDataStream, cancellationToken);
    }
}
