/*
 * Runs as a hosted background loop that takes queued jobs one at a time, runs a receiving pipeline
 * for each, and writes the finished pipeline to the response channel queued with the job. For IPP
 * jobs it also moves the job's metadata from Processing to Completed or Aborted. When a pipeline
 * fails or any exception occurs, the job's cached data is cleared, and in client mode an
 * undelivered-job notification is sent. An exception also completes the response channel with that
 * exception, so the waiting side sees the failure.
 */
using System.Threading.Channels;
using Ipp.Core.Jobs.Enums;
using Ipp.Server.JobRepository;
using Ipp.Server.Printers;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Pipeline;
using Pipeline.Context;
using WelsaRio.Api.Spooler.Models;
using Spooler.Client.Connections;
using JobInfo = Spooler.Domain.JobInfo;
using Spooler.JobReception.Store;
using Spooler.Options;
using TorleTec.Logging.Keywords;
using TorleTec.Logging.Scope;

namespace Spooler.JobReception.ReceivingPipelineQueue;

public class JobReceptionPipelineExecutor : BackgroundService
{
    private readonly IClientService clientService;
    private readonly IJobReceptionCache jobReceptionCache;
    private readonly IJobReceptionQueue jobReceptionQueue;
    private readonly ILogger<JobReceptionPipelineExecutor> logger;
    private readonly IJobIppMetadataRepository metadataRepository;
    private readonly IPipelineFactory pipelineFactory;
    private readonly IOptions<Printer> printerOptions;
    private readonly IOptionsMonitor<SpoolerOptions> spoolerOptions;

    public JobReceptionPipelineExecutor(
        IJobReceptionQueue jobReceptionQueue,
        IPipelineFactory pipelineFactory,
        IClientService clientService,
        IJobIppMetadataRepository metadataRepository,
        IJobReceptionCache jobReceptionCache,
        IOptions<Printer> printerOptions,
        IOptionsMonitor<SpoolerOptions> spoolerOptions,
        ILogger<JobReceptionPipelineExecutor> logger)
    {
        this.jobReceptionQueue = jobReceptionQueue;
        this.pipelineFactory = pipelineFactory;
        this.clientService = clientService;
        this.spoolerOptions = spoolerOptions;
        this.metadataRepository = metadataRepository;
        this.jobReceptionCache = jobReceptionCache;
        this.printerOptions = printerOptions;
        this.logger = logger;
    }

    private SpoolerOptions SpoolerOptions => spoolerOptions.CurrentValue;
    private Printer PrinterOptions => printerOptions.Value;

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        logger.LogTrace("JobReceptionPipelineExecutor is starting and ready to process IPP jobs");
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Dequeue waits for the next item. Cancelling stoppingToken ends the wait with an
                // OperationCanceledException, which the catch filter lets escape, and that stops
                // the loop. Other errors are logged and the loop continues.
                var (jobReceptionMetadata, channel) = await jobReceptionQueue.Dequeue(stoppingToken);
                await SafelyProcessJob(jobReceptionMetadata, channel, stoppingToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                logger.LogError(ex, "There was an error getting next work item from the queue");
            }
        }
    }

    private async ValueTask SafelyProcessJob(
        JobReceptionMetadata jobReceptionMetadata,
        Channel<Pipeline.Pipeline> channel,
        CancellationToken cancellationToken)
    {
        var (jobInfo, correlationId, ippJobId) = jobReceptionMetadata;
        // The scope tags all logging for this job with the correlation id that was queued with it.
        using var _ = new ActivityScope(correlationId);
        try
        {
            await ProcessJob(jobInfo, channel, ippJobId, cancellationToken);
        } catch (Exception ex)
        {
            // Completing the response channel with the exception passes the failure to the reader
            // awaiting the pipeline. TryComplete returns false if the channel was already
            // completed.
            if (!channel.Writer.TryComplete(ex))
            {
                logger.LogError("There was an error closing the response channel");
            }
            logger.LogError(ex, "Exception occured when processing the next work item");
            SetIppJobState(false, ippJobId);
            // No pipeline error code is available on this path, so the notification is sent with
            // null.
            await HandleFailedProcessing(jobInfo, null, cancellationToken);
        }
    }

    private async ValueTask ProcessJob(JobInfo jobInfo, Channel<Pipeline.Pipeline> channel, int? ippJobId, CancellationToken stoppingToken)
    {
        logger.LogInformation(
            (ippJobId != null ? "IPP" : "LPR") +
            " processing pipeline for job with GUID {JobGuid} starting",
            jobInfo.Id);

        // Only jobs with an IPP job id have metadata in the repository to mark as Processing.
        if (ippJobId != null)
        {
            metadataRepository.GetJob((int)ippJobId).JobState = JobState.Processing;
        }

        // Order matters here. Failure handling and the IPP state update finish before the pipeline
        // is written to the channel, so cache clearing and state changes are done by the time the
        // reader receives it.
        var result = await ExecutePipeline(jobInfo, stoppingToken);
        await PipelineFinishedHandler(result.Pipeline, jobInfo, ippJobId, result.ErrorCode, stoppingToken);
        await channel.Writer.WriteAsync(result.Pipeline, stoppingToken);
    }

    public override async Task StopAsync(CancellationToken stoppingToken)
    {
        logger.LogTrace("JobReceptionPipelineExecutor is stopping");
        await base.StopAsync(stoppingToken);
    }

    private async Task PipelineFinishedHandler(
        Pipeline.Pipeline pipeline,
        JobInfo jobInfo,
        int? ippJobId,
        ShowUndeliveredJobNotificationCommandErrorCode? errorCode,
        CancellationToken cancellationToken)
    {
        // Both outcomes end by setting the IPP job state. Only failure clears the cached job and
        // may send a notification.
        if (pipeline.State.IsSuccessful())
        {
            logger.LogInformation(
                "Receiving pipeline for job {JobGuid} finished successfully. {LogId}",
                jobInfo.Id,
                ippJobId == null ? LogId.LprJobPipelineFinished : LogId.IppJobPipelineFinished);
        }
        else
        {
            await HandleFailedProcessing(jobInfo, errorCode, cancellationToken);
            logger.LogError("Receiving pipeline for job {JobGuid} failed without an exception.", jobInfo.Id);
        }
        SetIppJobState(pipeline.State.IsSuccessful(), ippJobId);
    }

    private async Task HandleFailedProcessing(JobInfo jobInfo, ShowUndeliveredJobNotificationCommandErrorCode? undeliveredJobErrorCode, CancellationToken cancellationToken)
    {
        logger.LogInformation(
            "Deleting print job data for job with GUID {JobGuid} because the reception pipeline failed",
            jobInfo.Id);

        // Cached job data is cleared in every mode, while the notification below is sent only in
        // client mode.
        await jobReceptionCache.ClearJob(jobInfo.Id, cancellationToken);

        if (SpoolerOptions.Mode.IsClient())
        {
            await clientService.SendUndeliveredPrintJobNotification(
                jobInfo.ReceivedUserName,
                jobInfo.Title,
                undeliveredJobErrorCode);
        }
    }

    private async ValueTask<PipelineExecutionResult> ExecutePipeline(JobInfo jobInfo, CancellationToken cancellationToken)
    {
        var pipelineContext = new PipelineContext();
        // The job is placed in the shared context under "JobInfo", where the pipeline's steps can
        // reach it.
        pipelineContext.Items.TryAdd("JobInfo", jobInfo);

        var pipeline = pipelineFactory.Create(pipelineContext);
        try
        {
            // Only PipelineFailedException is caught here. Any other exception propagates to the
            // handler in SafelyProcessJob.
            await pipeline.Execute(pipelineContext, cancellationToken);
        } catch (PipelineFailedException e)
        {
            logger.LogError(e, "Receiving pipeline execution ended with exception");
        }

        // The error code used for the undelivered-job notification is read from the context's
        // "ErrorCode" entry.
        pipelineContext.TryGetKeyAndCheckType<ShowUndeliveredJobNotificationCommandErrorCode?>(
            "ErrorCode",
            out var errorCode);

        return new PipelineExecutionResult
        {
            Pipeline = pipeline,
            ErrorCode = errorCode
        };
    }

    private void SetIppJobState(bool isSuccessful, int? ippJobId)
    {
        if (ippJobId is null)
        {
            return;
        }
        var ippJob = metadataRepository.GetJob((int)ippJobId);
        // The printer's up time is stamped as the completion time for both completed and aborted
        // jobs.
        ippJob.TimeAtCompleted = PrinterOptions.PrinterUpTime;
        if (isSuccessful)
        {
            ippJob.JobState = JobState.Completed;
            ippJob.JobStateReasons = JobStateReasons.JobCompletedSuccessfully;
        }
        else
        {
            ippJob.JobState = JobState.Aborted;
            ippJob.JobStateReasons = JobStateReasons.JobAbortedBySystem;
        }
    }
}
