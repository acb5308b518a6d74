/*
 * Receives IPP requests posted to any of several routes and hands each one to the IPP handler
 * first. Only for supported operations that the handler accepted does it build job info, save the
 * document data to the job reception cache and queue the job for pipeline processing. Create-Job
 * carries no data, so only its job info is kept in the repository under the IPP job id.
 * Send-Document picks that job info up again, saves the data and waits on the pipeline's result
 * channel before answering. Print-Job is queued and answered without waiting. Failures in storage
 * or processing overwrite the handler's response status before it is returned.
 */
using Pipeline;

namespace Spooler.JobReception.Ipp;

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Domain;
using ReceivingPipelineQueue;
using Store;

using global::Ipp.Converter;
using global::Ipp.Core;
using global::Ipp.Core.Exceptions;
using global::Ipp.Core.Extensions;
using global::Ipp.Core.Helpers;
using global::Ipp.Core.Jobs;
using global::Ipp.Core.Jobs.Enums;
using global::Ipp.Server.IppHandling;
using global::Ipp.Server.IppHandling.Operations;

using Options;

using TorleTec.Logging.Keywords;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using static System.Diagnostics.Trace;

/// <summary>
/// "http://tools.ietf.org/html/rfc2910">rfc2910 - Internet Printing Protocol/1.1: Encoding and Transport</see>
/// "http://tools.ietf.org/html/rfc2911">rfc2911 - Internet Printing Protocol/1.1: Model and Semantics</see>
/// </summary>
public class IppController : ControllerBase
{
    /// <summary>
    /// Used when the route has no {queue} segment, both for the action parameter and as the queue
    /// name written into job info.
    /// </summary>
    private const string defaultQueueName = "secure";

    readonly IIppHandler ippHandler;
    readonly IJobInfoRepository ippJobInfoRepository;
    readonly IJobReceptionCache jobReceptionCache;
    readonly IJobReceptionQueue jobReceptionQueue;
    readonly ILogger<IppController> logger;
    readonly IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor;

    /// <summary>
    /// Handles IPP requests.
    /// </summary>
    public IppController(
        IIppHandler ippHandler,
        IJobInfoRepository ippJobInfoRepository,
        IJobReceptionCache jobReceptionCache,
        IJobReceptionQueue jobReceptionQueue,
        IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor,
        ILogger<IppController> logger)
    {
        this.ippHandler = ippHandler;
        this.ippJobInfoRepository = ippJobInfoRepository;
        this.jobReceptionCache = jobReceptionCache;
        this.jobReceptionQueue = jobReceptionQueue;
        this.spoolerOptionsMonitor = spoolerOptionsMonitor;
        this.logger = logger;
    }

    /// <summary>
    /// Read from the monitor on every access instead of being captured in the constructor.
    /// </summary>
    SpoolerOptions SpoolerOptions => spoolerOptionsMonitor.CurrentValue;

    /// <summary>
    /// No authentication is required, and all six routes reach the same handler: queue falls back
    /// to the default and username to null when the route omits them.
    /// </summary>
    [AllowAnonymous]
    [HttpPost("/")]
    [HttpPost("{queue}")]
    [HttpPost("ipp/print")]
    [HttpPost("ipp/print/queues/{queue}")]
    [HttpPost("ipp/print/users/{username}")]
    [HttpPost("ipp/print/queues/{queue}/users/{username}")]
    public Task<ActionResult<IIppMessage>> HandleIppMessage([FromBody] IppMessage ippMessage, string queue = defaultQueueName, string? username = null, CancellationToken cancellationToken = default) =>
        HandleIncomingIppRequest(ippMessage, queue, username, cancellationToken);

    /// <summary>
    /// The handler always runs first, so unsupported operations and refused requests still get its
    /// response; job storage and queueing apply only to supported operations that it accepted.
    /// </summary>
    async Task<ActionResult<IIppMessage>> HandleIncomingIppRequest(IIppMessage ippMessage, string queue = defaultQueueName, string? username = null, CancellationToken cancellationToken = default)
    {
        IIppMessage response = this.ippHandler.HandleIpp(ippMessage);

        // Any unsupported operation, a response with no status code, or a non-successful status
        // returns the handler's response unchanged, with nothing stored or queued.
        if (!ippMessage.OperationId.IsSupported() || response.StatusCode is not { } status || !status.IsSuccessful())
            return new ActionResult<IIppMessage>(response);

        // Checked before any job info is built, so a client is refused with
        // server-error-not-accepting-jobs instead of having its data lost after acceptance.
        if (!await jobReceptionCache.IsAvailable(cancellationToken))
        {
            logger.LogWarning("Terminating IPP connection because job store is not available");
            return new ActionResult<IIppMessage>(CreateNotAcceptingJobsResponse(ippMessage));
        }


        // The job id comes from the handler's response and is -1 when absent; job-guid is also
        // read from the response, and a new GUID is used when that attribute is missing.
        int ippJobId = IppOperation.ParseIntegerAttribute(response.JobAttributes, "job-id", -1);
        Guid jobGuid = Guid.Parse(IppOperation.ParseStringAttribute(response.JobAttributes, "job-guid", Guid.NewGuid().ToString()));
        var jobInfo = CreateJobInfo(ippMessage, jobGuid, username, queue);

        // Create-Job only records job info under the IPP job id so that a later Send-Document for
        // the same id can find it.
        if (ippMessage.OperationId == OperationId.CreateJob)
        {
            ippJobInfoRepository.Store(ippJobId, jobInfo);
        }

        if (ippMessage.OperationId == OperationId.SendDocument)
        {
            // Send-Document replaces the freshly built job info with the one stored at Create-Job,
            // then adds the document name as title and stores it again. Without a stored one, as
            // for a closing request that the handler answers with no job id, nothing is stored.
            var storedJobInfo = ippJobInfoRepository.Retrieve(ippJobId);
            if (storedJobInfo == null)
            {
                return new ActionResult<IIppMessage>(response);
            }

            jobInfo = storedJobInfo;
            EnhanceJobInfoWithJobTitle(jobInfo, ippMessage);
            ippJobInfoRepository.Store(ippJobId, jobInfo);
        }

        // Create-Job stops before this point and returns the handler's response, because it
        // carries no document data.
        if (ippMessage.OperationId is OperationId.PrintJob or OperationId.SendDocument)
        {
            await StoreJobAndStartProcessing(ippMessage, jobInfo, ippJobId, response, cancellationToken);
        }

        return new ActionResult<IIppMessage>(response);
    }

    async Task StoreJobAndStartProcessing(IIppMessage ippMessage, JobInfo jobInfo, int ippJobId, IIppMessage response, CancellationToken cancellationToken)
    {
        // jobInfo.Id is the GUID used as the key for the stored data.
        logger.LogDebug("Receive job operation obtained. Receiving job with GUID {JobGuid}. {LogId}", jobInfo.Id, LogId.Info);

        long size = await StoreJobData(jobInfo.Id, ippMessage.Data, cancellationToken);

        // StoreJobData returns -1 on any failure, while 0 or more is the saved size, which is
        // copied into the job info before queueing.
        if (size > -1)
        {
            jobInfo.Size = size;
            logger.LogInformation("Added job {JobGuid} to processing queue", jobInfo.Id);

            // Bundles the job info, the current correlation activity id and the IPP job id for the
            // processing pipeline.
            JobReceptionMetadata receiveJobMetadata = new(jobInfo, CorrelationManager.ActivityId, ippJobId);
            // Queueing is tied to the request's abort token, so it is cancelled when the client
            // disconnects.
            var responseChannel = await jobReceptionQueue.Add(receiveJobMetadata, HttpContext.RequestAborted);
            // Only Send-Document waits for the pipeline outcome; Print-Job is answered straight
            // after queueing, with the handler's status.
            if (ippMessage.OperationId == OperationId.SendDocument)
            {
                await HandlePipelineProcessingResult(responseChannel, response);
            }
        }
        else
        {
            logger.LogInformation("Failed to add job {JobGuid} to processing queue, storing data failed", jobInfo.Id);
            // The handler had already reported success, so this status overrides it to tell the
            // client the job was cancelled.
            response.StatusCode = global::Ipp.Core.StatusCode.serverErrorJobCanceled;
        }
    }

    /// <summary>
    /// Any exception from the cache is logged and turned into -1, so the caller has a single
    /// failure check.
    /// </summary>
    async Task<long> StoreJobData(Guid jobId, Stream? ippMessageData, CancellationToken cancellationToken)
    {
        try
        {
            var size = await jobReceptionCache.SaveJobData(jobId, ippMessageData, cancellationToken);
            if (size > -1)
            {
                logger.LogInformation("Job data saved successfully for job with GUID {JobGuid}. {LogId}", jobId, LogId.Info1);
            }

            return size;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Job data for job with GUID {JobGuid} could not be stored.", jobId);
            return -1;
        }
    }

    /// <summary>
    /// Handles pipeline processing results.
    /// </summary>
    /// <param name="responseChannel">Channel delivering the result of pipeline processing.</param>
    /// <param name="response">Ipp response.</param>
    async Task HandlePipelineProcessingResult(System.Threading.Channels.Channel<Pipeline.Pipeline> responseChannel, IIppMessage response)
    {
        // Stays null if reading fails, which sends control to the aborted branch below.
        Pipeline.Pipeline? pipeline = null;
        try
        {
            // Waits with no token until the pipeline writes its result; a channel completed
            // without an item makes ReadAsync throw, which is caught here.
            pipeline = await responseChannel.Reader.ReadAsync();
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error occured when waiting for the result of pipeline processing");
        }

        // On success the job attributes are set to completed and completed-successfully; any other
        // outcome, including no result, sets job-canceled status, aborted state and
        // aborted-by-system.
        if (pipeline != null && pipeline.State.IsSuccessful())
        {
            response.StatusCode = global::Ipp.Core.StatusCode.successfulOk;
            response.ReplaceAttribute(IppTag.JobAttributes, new IppAttribute(IppTag.Enum, "job-state", Utility.ConvertToByte((int)JobState.Completed)));
            response.ReplaceAttribute(IppTag.JobAttributes, new IppAttribute(IppTag.Keyword, "job-state-reasons", Utility.ConvertToByte(JobStateReasons.JobCompletedSuccessfully)));
        }
        else
        {
            response.StatusCode = global::Ipp.Core.StatusCode.serverErrorJobCanceled;
            response.ReplaceAttribute(IppTag.JobAttributes, new IppAttribute(IppTag.Enum, "job-state", Utility.ConvertToByte((int)JobState.Aborted)));
            response.ReplaceAttribute(IppTag.JobAttributes, new IppAttribute(IppTag.Keyword, "job-state-reasons", Utility.ConvertToByte(JobStateReasons.JobAbortedBySystem)));
        }
    }

    /// <summary>
    /// Enhances job info with job title received from the client.
    /// </summary>
    /// <param name="jobInfo">Job info.</param>
    /// <param name="requestIppMessage">Request from the client.</param>
    static void EnhanceJobInfoWithJobTitle(JobInfo jobInfo, IIppMessage requestIppMessage)
    {
        // A missing or empty document-name leaves the title that was stored at Create-Job.
        var jobTitle = IppOperation.ParseStringAttribute(requestIppMessage.OperationAttributes, "document-name");
        if (!String.IsNullOrEmpty(jobTitle))
        {
            jobInfo.Title = jobTitle;
        }
    }

    JobInfo CreateJobInfo(IIppMessage ippMessage, Guid jobGuid, string? username = null, string queueName = defaultQueueName)
    {
        // Records the current UTC time and the client's remote address mapped to IPv4 text, which
        // is null when the connection has no remote address.
        var jobInfo = ippMessage.GetJobInfo(
            jobGuid,
            username,
            queueName,
            DateTime.UtcNow,
            HttpContext.Connection.RemoteIpAddress?.MapToIPv4().ToString(),
            0
        );
        // Tags the job with this spooler's GUID, taken from the current options.
        jobInfo.SpoolerId = SpoolerOptions.Guid;
        return jobInfo;
    }

    /// <summary>
    /// Echoes the request's version and request id so the client can match the reply, and carries
    /// only the attributes-charset operation attribute with utf-8.
    /// </summary>
    static IIppMessage CreateNotAcceptingJobsResponse(IIppMessage request) =>
        new IppMessage() {
            VersionMajor = request.VersionMajor,
            VersionMinor = request.VersionMinor,
            RequestId = request.RequestId,
            OperationAttributes = new IppGroup() {
                Attributes = new System.Collections.Generic.List<IppAttribute>() {
                    new IppAttribute() {
                        Name = "attributes-charset",
                        Tag = IppTag.Charset,
                        Values = new System.Collections.Generic.List<byte[]> {
                            System.Text.Encoding.UTF8.GetBytes("utf-8")
                        }
                    }
                }
            },
            StatusCode = global::Ipp.Core.StatusCode.serverErrorNotAcceptingJobs
        };
}
