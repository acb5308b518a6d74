/*
 * Receives print jobs over HTTP, stores them, and serves them back rewritten for a printer vendor.
 * One reception path takes two requests: the raw data is posted to {jobId}/data, then metadata to
 * {jobId}/metadata, which saves job info and forwards a job ticket to the remote job service with
 * the caller's Authorization header. The other path takes one multipart request: it writes the
 * file to the reception cache, queues it, and waits for the receiving pipeline's result. Downloads
 * need either an authenticated user whose ownership the job service confirms, or a single-use
 * token held in the memory cache. Every download goes through CreateModifiedJobFileStream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using BrunoZell.ModelBinding;
using IdentityModel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Rest;
using Microsoft.Net.Http.Headers;
using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;
using WelsaRio.Api.Spooler.Models;
using Spooler.Api.Authentication;
using Spooler.Api.Extensions;
using Spooler.Api.Model;
using Spooler.Client.Connections;
using Spooler.Domain;
using Spooler.JobModification;
using Pipeline;
using Spooler.JobReception.ReceivingPipelineQueue;
using Spooler.JobReception.Store;
using Spooler.JobServiceCommunication.Extensions;
using Spooler.Options;
using TorleTec.Logging.Keywords;
using FinishingOptions = Spooler.Domain.FinishingOptions;
using HeaderUtilities = Spooler.JobServiceCommunication.Extensions.HeaderUtilities;
using JobTicket = WelsaRio.Api.JobService.Models.JobTicket;
using PrintJob = Spooler.Domain.PrintJob;
using PrintJobProperties = Spooler.Domain.PrintJobProperties;
using PrintJobProperties3D = Spooler.Domain.PrintJobProperties3D;
using PrintRequest = Spooler.Domain.PrintRequest;
using User = Spooler.Domain.User;
using VendorSpecifics = Spooler.Domain.VendorSpecifics;

namespace Spooler.Api
{

    /// <summary>
    /// Actions without their own absolute route sit under /jobs. Routes starting with "/"
    /// (access-tokens, JobData, jobs/data/availability) ignore this prefix.
    /// </summary>
    [Route("[controller]")]
    public class JobsController : ControllerBase
    {
        /// <summary>
        /// Used only by Post, to hand an access token to whatever is waiting on the matching nonce.
        /// </summary>
        private readonly IClientService clientService;
        private readonly IJobModifierFactory jobModifierFactory;
        private readonly IJobService jobService;
        /// <summary>
        /// Store read by the two-request reception path and by every download action. The multipart
        /// path writes to receptionCache instead.
        /// </summary>
        private readonly IJobStore jobStore;
        private readonly ILogger<JobsController> logger;

        private readonly IMapper mapper;
        /// <summary>
        /// Holds single-use download tokens. Each entry is created in GetTemporaryTokenForJobData
        /// and removed when JobDataForTemporaryTokenInternal finds it.
        /// </summary>
        private readonly IMemoryCache memoryCache;

        /// <summary>
        /// Checked for availability and written to only by the multipart reception path, through
        /// StoreJobData.
        /// </summary>
        private readonly IJobReceptionCache receptionCache;
        private readonly IJobReceptionQueue receptionQueue;

        private readonly IOptionsModifiedMonitor<SpoolerApiOptions> spoolerApiOptionsMonitor;
        /// <summary>
        /// CurrentValue is read at each use, so a changed spooler GUID or token timeout applies to
        /// the next request without restarting.
        /// </summary>
        private readonly IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor;

        /// <summary>
        /// Holds only the injected services; all work happens per request in the actions.
        /// </summary>
        public JobsController(
            IClientService clientService,
            IJobStore jobStore,
            IJobReceptionQueue receptionQueue,
            IJobReceptionCache receptionCache,
            IMapper mapper,
            IJobService jobService,
            IJobModifierFactory jobModifierFactory,
            IMemoryCache memoryCache,
            IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor,
            IOptionsModifiedMonitor<SpoolerApiOptions> spoolerApiOptionsMonitor,
            ILogger<JobsController> logger)
        {
            this.logger = logger;
            this.memoryCache = memoryCache;
            this.clientService = clientService;
            this.jobStore = jobStore;
            this.receptionQueue = receptionQueue;
            this.receptionCache = receptionCache;
            this.mapper = mapper;
            this.jobService = jobService;
            this.jobModifierFactory = jobModifierFactory;
            this.spoolerOptionsMonitor = spoolerOptionsMonitor;
            this.spoolerApiOptionsMonitor = spoolerApiOptionsMonitor;
        }

        [HttpPost]
        [RestrictToLocalhost]
        [Route("/access-tokens")]
        [Authorize("IdentityServer")]
        public ActionResult Post([FromBody] AccessToken accessToken)
        {
            logger.LogInformation("Received access token for nonce {Nonce} from client", accessToken.Nonce);

            clientService.ProvideToken(accessToken.Nonce, accessToken.AccessToken1);

            return new OkResult();
        }

        [HttpPost]
        [Authorize]
        [Route("{jobId}/metadata")]
        [Authorize("IdentityServer")]
        public async Task<IActionResult> SendJobMetadata(Guid jobId, [FromBody] PrintJobMetadata jobMetadata, CancellationToken cancellationToken)
        {
            // Deletes only the job info, not the data. The job's data then still exists but has no
            // info, so the checks below accept another metadata post for it. A failed delete is
            // logged and otherwise ignored.
            async Task DeleteInfoFile()
            {
                if (!await jobStore.DeleteJobInfo(jobId, cancellationToken))
                {
                    logger.LogError("Job info for print job with GUID {JobGuid} from the job store could not be deleted. It might not be possible to send another one for this print job.", jobId);
                }
            }

            // Without an Authorization header no ticket can be forwarded. The whole job, data and
            // info, is deleted, so the client has to upload it again.
            if (!Request.Headers.TryGetValue(HeaderNames.Authorization, out var accessToken))
            {
                logger.LogError(
                    "Received request for print job with GUID {JobGuid} does not contain an Authorization header and thus we cannot send a job ticket to the job service. Delete job data and job info.", jobId);

                await jobStore.Delete(jobId, cancellationToken);

                return BadRequest();
            }

            var sourceAddress = HttpContext.Connection.RemoteIpAddress;

            // Overwritten before any mapping, so the stored info and the ticket both carry this
            // spooler's GUID, whatever the client sent.
            jobMetadata.SpoolerId = spoolerOptionsMonitor.CurrentValue.Guid;

            // Data must arrive first. Metadata for an unknown job returns 404 and nothing is
            // stored.
            if (!await jobStore.JobDataExists(jobId, cancellationToken))
            {
                logger.LogWarning("Received job metadata for a print job with GUID {JobGuid} that does not exist. The request came from {SourceAddress}.", jobId, sourceAddress);

                return NotFound();
            }

            // A job accepts metadata only once. A second post returns 400 while info exists; after
            // DeleteInfoFile has run, a post is accepted again.
            if (await jobStore.JobInfoExists(jobId, cancellationToken))
            {
                logger.LogWarning("Received job metadata for a print job with GUID {JobGuid} but it already has metadata in the job store. The request came from {SourceAddress}.", jobId, sourceAddress);

                return BadRequest();
            }

            logger.LogInformation("Storing job metadata for the print job with GUID {JobGuid}. The request came from {SourceAddress}.", jobId, sourceAddress);

            // The runtime type of Properties picks the info kind. Anything other than the 2D
            // JobProperties type, null included (an "is" test on null is false), maps to
            // JobInfo3D.
            JobInfo jobInfo = jobMetadata.Properties is WelsaRio.Api.Spooler.Models.JobProperties
                ? mapper.Map<PrintJobMetadata, JobInfo2D>(jobMetadata)
                : mapper.Map<PrintJobMetadata, JobInfo3D>(jobMetadata);

            // Info is saved before the ticket is sent. Each failure below then has to call
            // DeleteInfoFile to allow a retry.
            if (!await jobStore.SaveJobInfo(jobInfo, cancellationToken))
            {
                logger.LogError("Job info for print job with GUID {JobGuid} could not be stored. It will have be sent again.", jobId);

                return BadRequest();
            }

            JobTicket jobTicket = mapper.Map<PrintJobMetadata, JobTicket>(jobMetadata);

            try
            {
                // Passes on the caller's Authorization values unchanged, so the job service sees
                // the same credentials as this request.
                var authHeader = new Dictionary<string, List<string>>()
                {
                    [HeaderNames.Authorization] = accessToken.ToList(),
                };

                logger.LogInformation("Sending job ticket for the print job with GUID {JobGuid} to the remote job service.", jobId);

                var response = await jobService.CreateJobWithHttpMessagesAsync(jobTicket, authHeader, cancellationToken);
                // A null response counts as a failed send: the info is removed and the request
                // returns 400.
                if (response == null)
                {
                    logger.LogError("Job ticket for the print job with GUID {JobGuid} could not be successfully sent. Received invalid response from the remote job service.", jobId);

                    await DeleteInfoFile();

                    return BadRequest();
                }

                logger.LogInformation(
                    "Print job ticket for job with GUID {JobGuid} sent {@JobTicket}. {LogId}",
                    jobTicket.JobId,
                    jobTicket,
                    LogId.JobTicketSend);
            }
            catch (HttpOperationException e)
            {
                // Only HttpOperationException is handled here. Both of its branches remove the
                // info first, so the metadata can be posted again.
                await DeleteInfoFile();

                // A 401 from the job service reaches the client as 401. Every other status from
                // the service becomes 400.
                if (e.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    logger.LogError("Job ticket for the print job with GUID {JobGuid} could not be sent because Job Service return Unauthorized.", jobId);
                    return Unauthorized();
                }

                logger.LogError(e, "Job ticket for the print job with GUID {JobGuid} could not be sent to the Job Service.", jobId);
                return BadRequest();
            }

            logger.LogInformation(
                "Receiving job with GUID {JobGuid} via HTTP finished. {LogId}",
                jobId,
                LogId.JobReceived);

            // 201 with no body. The job id is already in the route.
            return StatusCode(201);
        }

        [HttpPost]
        [Authorize]
        [Route("{jobId}/data")]
        [Authorize("IdentityServer")]
        public async Task<IActionResult> SendJobData(Guid jobId, CancellationToken cancellationToken)
        {
            var sourceAddress = HttpContext.Connection.RemoteIpAddress;

            if (await jobStore.JobDataExists(jobId, cancellationToken))
            {
                logger.LogWarning("Received job data for a print job with GUID {JobGuid} but it already exists in the job store. The request came from {SourceAddress}.", jobId, sourceAddress);

                return BadRequest();
            }

            logger.LogDebug(
                "Started receiving job with GUID {JobGuid} via HTTP. The request came from {SourceAddress}. {LogId}",
                jobId, sourceAddress,
                LogId.JobReceptionStarted);

            logger.LogDebug(
                "Saving job data for job with GUID {JobGuid}. {LogId}",
                jobId,
                LogId.JobDataSaving);

            // Streams HttpContext.Request.Body straight into the store. A false result returns
            // 400, and the client can retry because JobDataExists decides whether data was stored.
            if (!await jobStore.SaveJobData(jobId, HttpContext.Request.Body, cancellationToken))
            {
                logger.LogError("Job data for the print job with GUID {JobGuid} could not be stored in the job store. Returning 400. The request came from {SourceAddress}.", jobId, sourceAddress);

                return BadRequest();
            }

            logger.LogInformation(
                "Job data saved successfully for job with GUID {JobGuid}. {LogId}",
                jobId,
                LogId.JobDataSaved);

            return StatusCode(201);
        }

        [HttpPost]
        [Authorize]
        [Route("data")]
        [Authorize("IdentityServer")]
        [TypeFilter(typeof(JsonSerializationExceptionFilter))]
        public async Task<IActionResult> ReceiveJobData(
            [FromForm]
            IFormFile? jobData,
            [ModelBinder(typeof(JsonModelBinder))]
            WelsaRio.Api.Spooler.Models.FinishingOptions finishingOptions,
            CancellationToken cancellationToken)
        {
            // Checked before anything else, so an unavailable cache returns 503 without reading
            // the upload.
            if (!await receptionCache.IsAvailable(cancellationToken))
            {
                logger.LogError("Error receiving job via HTTP, job store was unavailable");
                return StatusCode(503);
            }

            // The username becomes the job's ReceivedUserName, so a request whose claims lack it
            // is rejected.
            var username = User.FindUsername()?.Value;

            if (string.IsNullOrEmpty(username))
            {
                logger.LogError("Username was not found in current user's claims");
                return BadRequest();
            }

            if (jobData == null)
            {
                logger.LogError("File 'jobData' is required for job reception, but it was not present in the form request");
                return BadRequest();
            }

            var sourceAdress = HttpContext.Connection.RemoteIpAddress;

            logger.LogDebug(
                "Started receiving job data via HTTP. The request came from {SourceAddress} with finishing options {@FinishingOptions}. {LogId}",
                sourceAdress, finishingOptions,
                LogId.JobReceptionStarted);

            // Absent finishing options are replaced with a default-constructed instance before
            // mapping, so the job always has an options object.
            var job = CreateJobInfo(jobData, username, mapper.Map<FinishingOptions>(finishingOptions ?? new WelsaRio.Api.Spooler.Models.FinishingOptions()));

            // Storing uses HttpContext.RequestAborted rather than the action's token. A result of
            // -1 or lower means storing failed, including when StoreJobData caught an exception.
            var jobDataSize = await StoreJobData(job.Id, jobData.OpenReadStream(), HttpContext.RequestAborted);
            if (jobDataSize > -1)
            {
                // Replaces the 0 that CreateJobInfo set with the byte count the cache reports.
                job.Size = jobDataSize;

                logger.LogInformation(
                    "Added job {JobTitle} {JobGuid} to processing queue",
                    job.Title,
                    job.Id);

                // Queues the job with the current ActivityId for log correlation. The returned
                // object's Reader gives the pipeline once processing ends, so this request waits
                // for the pipeline.
                var receptionQueueWriter = await receptionQueue.Add(new JobReceptionMetadata(job, System.Diagnostics.Trace.CorrelationManager.ActivityId), HttpContext.RequestAborted);

                Pipeline.Pipeline? pipeline = null;
                try
                {
                    // Any failure while waiting, cancellation included, is logged and leaves
                    // pipeline null. That leads to the 500 at the end.
                    pipeline = await receptionQueueWriter.Reader.ReadAsync(cancellationToken);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Error occured when waiting for the result of pipeline processing");
                }

                if (pipeline != null && pipeline.State.IsSuccessful())
                {
                    logger.LogInformation(
                        "Job was successfully received {JobTitle} {JobGuid}. {LogId}",
                        job.Title,
                        job.Id,
                        LogId.JobReceived);

                    // Maps the in-memory job back to the API metadata shape for the response body.
                    // Only the two JobInfo kinds built by CreateJobInfo are expected here.
                    var metadata = job switch
                    {
                        JobInfo2D jobInfo2D => mapper.Map<JobInfo2D, PrintJobMetadata>(jobInfo2D),
                        JobInfo3D jobInfo3D => mapper.Map<JobInfo3D, PrintJobMetadata>(jobInfo3D),
                        _ => throw new ArgumentException("Unknown job type")
                    };

                    // The Location header points at the action named GetJobData with this job's
                    // id.
                    return CreatedAtAction("GetJobData", new { jobId = job.Id }, metadata);
                }

                logger.LogError(
                    "Failed to receive job {JobTitle} {JobGuid} the receiving pipeline most likely failed. {LogId}",
                    job.Title,
                    job.Id,
                    LogId.JobReceived);
            }
            else
            {
                logger.LogError(
                    "Failed to add job {JobTitle} {JobGuid} to processing queue, storing data failed. {LogId}",
                    job.Title,
                    job.Id,
                    LogId.JobReceived);
            }

            // Reached when storing failed, when the pipeline failed, or when its result could not
            // be read.
            return StatusCode(500);
        }

        /// <summary>
        /// Only a content type exactly equal to "application/job-3d" gives a 3D job; any other
        /// type, or null Headers, gives a 2D job. Both kinds get a new random Id, the fixed queue
        /// "secure", default properties and Size 0 until storage reports the real size.
        /// </summary>
        private JobInfo CreateJobInfo(IFormFile jobData, string username, FinishingOptions finishingOptions)
        {
            if (jobData.Headers != null && jobData.ContentType == "application/job-3d")
            {
                return new JobInfo3D()
                {
                    SpoolerId = spoolerOptionsMonitor.CurrentValue.Guid,
                    Id = Guid.NewGuid(),
                    Title = jobData.FileName,
                    ReceivedUserName = username,
                    ReceivingStarted = DateTime.Now,
                    QueueName = "secure",
                    SenderAddress = HttpContext.Connection.RemoteIpAddress?.MapToIPv4().ToString(),
                    Size = 0,
                    FinishingOptions = finishingOptions,
                    Properties = PrintJobProperties3D.WithDefaults()
                };
            }
            else
            {
                return new JobInfo2D()
                {
                    SpoolerId = spoolerOptionsMonitor.CurrentValue.Guid,
                    Id = Guid.NewGuid(),
                    Title = jobData.FileName,
                    ReceivedUserName = username,
                    ReceivingStarted = DateTime.Now,
                    QueueName = "secure",
                    SenderAddress = HttpContext.Connection.RemoteIpAddress?.MapToIPv4().ToString(),
                    Size = 0,
                    FinishingOptions = finishingOptions,
                    Properties = PrintJobProperties.WithDefaults()
                };
            }
        }

        /// <summary>
        /// Turns every outcome into a single number: the size returned by the reception cache, or
        /// -1 when it throws. The caller then needs only the "&gt; -1" check.
        /// </summary>
        private async Task<long> StoreJobData(Guid jobId, Stream jobData, CancellationToken cancellationToken)
        {
            try
            {
                var jobDataSize = await receptionCache.SaveJobData(jobId, jobData, cancellationToken);

                // The success log is written only for a non-negative size; any other value is
                // passed back unchanged and the caller treats it as a failure.
                if (jobDataSize > -1)
                {
                    logger.LogInformation(
                        "Job data saved successfully for job with GUID {JobGuid}. {LogId}",
                        jobId,
                        LogId.JobDataSaved);
                }

                return jobDataSize;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Job data for job with GUID {JobGuid} could not be stored.", jobId);

                return -1;
            }
        }

        [HttpGet]
        [Route("{jobId}/data/single-use-token")]
        [Authorize("CloudTerminal")]
        public async Task<IActionResult> GetTemporaryTokenForJobData(Guid jobId, CancellationToken cancellationToken)
        {
            var token = JobDataTemporaryTokenCacheDataModel.GenerateNewToken();

            logger.LogInformation("Received request creating temporary token for job data {JobGuid}", jobId);

            // Info and data must both exist, since the download builds its print request from the
            // info and rewrites the data.
            if (!await jobStore.JobInfoExists(jobId, cancellationToken) || !await jobStore.JobDataExists(jobId, cancellationToken))
            {
                logger.LogWarning("Job with id was not found in the job store {JobGuid}", jobId);
                return NotFound();
            }

            var username = User.FindUsername()?.Value;
            var userId = User.FindFirst(UserClaims.UserId)?.Value;
            var accessToken = User.FindFirst(UserClaims.AccessToken)?.Value;
            var displayName = User.FindFirst(ClaimTypes.Name)?.Value;

            try
            {
                // Throws ArgumentException for the first missing or blank value among username,
                // userId and accessToken. That becomes 401 here.
                VerifyAllUserInformationExists(username, userId, accessToken, cancellationToken);
            }
            catch (ArgumentException e)
            {
                logger.LogWarning(e, "Some user information is missing in authentication data");
                return Unauthorized();
            }

            try
            {
                // Ownership counts as proven when the call returns without throwing; its result is
                // not inspected. Any exception, whether a rejection or a network error, returns
                // 401.
                await jobService.JobForUserExistsWithHttpMessagesAsync(userId, jobId, HeaderUtilities.CreateAuthorizationHeader(accessToken), cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogWarning(e, "User with ID {UserId} is not authorized to print job {JobGuid}", userId, jobId);
                return Unauthorized();
            }

            // The entry is committed to the cache when disposed, so the expiry and value are set
            // inside the using block. The cached model keeps the job id, username and display name
            // for the later download.
            using (var cacheEntry = memoryCache.CreateEntry(JobDataTemporaryTokenCacheDataModel.GetMemoryCacheKey(token)))
            {
                cacheEntry.AbsoluteExpirationRelativeToNow = spoolerApiOptionsMonitor.CurrentValue.JobDataTemporaryTokenExpirationTimeout;
                cacheEntry.SetValue(new JobDataTemporaryTokenCacheDataModel(jobId, username, displayName));
            }

            logger.LogInformation("Returning temporary token for job data {JobGuid} with token expiration {AbsoluteExpirationRelativeToNow}",
                jobId,
                spoolerApiOptionsMonitor.CurrentValue.JobDataTemporaryTokenExpirationTimeout);

            // Serialized as JSON with a single Token property.
            return new JsonResult(new JobDataTemporaryTokenRecord(token));
        }

        [HttpGet]
        [Route("{jobId}/data")]
        public async Task<IActionResult> GetJobDataForTemporaryToken(
            Guid jobId,
            [RequiredFromQuery] string token,
            CancellationToken cancellationToken,
            [FromQuery] PrinterVendor vendor = PrinterVendor.HP)
        {
            return await JobDataForTemporaryTokenInternal(jobId, token, cancellationToken, vendor);
        }


        [HttpGet]
        [Route("{jobId}/data")]
        public async Task<IActionResult> GetJobDataForTemporaryToken(
            Guid jobId,
            [RequiredFromQuery] string singleUseToken,
            [FromQuery] PrinterVendor vendor = PrinterVendor.HP)
        {

            // This overload takes no CancellationToken parameter and passes
            // HttpContext.RequestAborted instead.
            return await JobDataForTemporaryTokenInternal(jobId, singleUseToken, HttpContext.RequestAborted, vendor);
        }

        /// <summary>
        /// A token can be used only once: every branch that finds it in the cache removes it,
        /// whether the download succeeds or not. Unknown, expired or blank tokens all give 404.
        /// </summary>
        private async Task<IActionResult> JobDataForTemporaryTokenInternal(Guid jobId, string token, CancellationToken cancellationToken, PrinterVendor vendor)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                logger.LogWarning("Received request to download job data {JobGuid} with invalid token!", jobId);
                return NotFound();
            }

            var tokenKey = JobDataTemporaryTokenCacheDataModel.GetMemoryCacheKey(token);

            logger.LogInformation("Received request to download job data {JobGuid} with a temporary token", jobId);

            if (memoryCache.TryGetValue(tokenKey, out JobDataTemporaryTokenCacheDataModel tokenData))
            {
                // A token issued for another job is removed on this attempt as well, so it cannot
                // later be used for its own job.
                if (tokenData.JobId != jobId)
                {
                    logger.LogWarning("Job with id {JobGuid} specified as parameter is different from what was stored for the token {TokenJobGuid}",
                        jobId, tokenData.JobId);
                    memoryCache.Remove(tokenKey);
                    return NotFound();
                }

                if (!await jobStore.JobInfoExists(tokenData.JobId, cancellationToken) || !await jobStore.JobDataExists(tokenData.JobId, cancellationToken))
                {
                    logger.LogWarning("Job with id was not found in the job store {JobGuid}", tokenData.JobId);
                    memoryCache.Remove(tokenKey);
                    return NotFound();
                }

                // Removed before the file is built, so a second request with this token gets 404
                // even while the first is still streaming.
                memoryCache.Remove(tokenKey);

                logger.LogInformation("Sending Job Data {JobGuid} with Vendor {Vendor}", tokenData.JobId, Enum.GetName(vendor));
                // User name and display name come from the cache entry written when the token was
                // issued, not from the claims of this request.
                return new FileStreamResult(await CreateModifiedJobFileStream(tokenData.JobId, tokenData.UserName, tokenData.DisplayName, vendor, cancellationToken), "application/octet-stream");
            }

            logger.LogWarning("Trying to get Job Data {JobGuid} for a token that is no longer valid!", jobId);
            return NotFound();
        }

        [HttpGet]
        [Authorize("CloudTerminal")]
        [Route("{jobId}/data")]
        [Route("/JobData/{jobId}")]
        [ActionName("GetJobData")]
        public async Task<IActionResult> GetJobData(Guid jobId, CancellationToken cancellationToken, [FromQuery] PrinterVendor vendor = PrinterVendor.HP)
        {
            logger.LogInformation("Received request for downloading job data for job with GUID: {JobGuid}", jobId);

            if (!await jobStore.JobInfoExists(jobId, cancellationToken) || !await jobStore.JobDataExists(jobId, cancellationToken))
            {
                logger.LogWarning("Job with GUID was not found in the job store {JobGuid}", jobId);
                return NotFound();
            }

            var username = User.FindUsername()?.Value;
            var userId = User.FindFirst(UserClaims.UserId)?.Value;
            var accessToken = User.FindFirst(UserClaims.AccessToken)?.Value;
            var displayName = User.FindFirst(ClaimTypes.Name)?.Value;

            try
            {
                VerifyAllUserInformationExists(username, userId, accessToken, cancellationToken);
            }
            catch (ArgumentException e)
            {
                logger.LogWarning(e, "Some user information is missing in authentication data");
                return Unauthorized();
            }

            try
            {
                await jobService.JobForUserExistsWithHttpMessagesAsync(userId, jobId, HeaderUtilities.CreateAuthorizationHeader(accessToken), cancellationToken);
            }
            catch (Exception e)
            {
                logger.LogWarning(e, "User with ID {UserId} is not authorized to print job {JobGuid}", userId, jobId);
                return Unauthorized();
            }

            return new FileStreamResult(await CreateModifiedJobFileStream(jobId, username, displayName, vendor, cancellationToken), "application/octet-stream");
        }

        [HttpPost]
        [HttpOptions]
        [Authorize("CloudTerminal")]
        [EnableCors("AllowAllPolicy")]
        [Route("/jobs/data/availability")]
        [ActionName("GetAvailableJobIds")]
        public async Task<IActionResult> GetAvailableJobIds([FromBody] IEnumerable<Guid> requestedJobIds, CancellationToken cancellationToken)
        {
            var username = User.FindUsername()?.Value;
            var userId = User.FindFirst(UserClaims.UserId)?.Value;
            var accessToken = User.FindFirst(UserClaims.AccessToken)?.Value;

            try
            {
                VerifyAllUserInformationExists(username, userId, accessToken, cancellationToken);
            }
            catch (ArgumentException e)
            {
                logger.LogWarning(e, "Some user information is missing in authentication data");
                return Unauthorized();
            }

            // The claim check runs first, so a request with missing user information gets 401 even
            // with no body. A missing body returns 400.
            if (requestedJobIds == null)
            {
                return BadRequest();
            }

            var response = await jobStore.GetFilteredJobIds(requestedJobIds, cancellationToken);

            return Ok(response);
        }

        /// <summary>
        /// Fails on the first missing value, in the order username, userId, accessToken. A value
        /// that is only whitespace counts as missing. Callers turn the ArgumentException into 401.
        /// </summary>
        private static void VerifyAllUserInformationExists(string? username, string? userId, string? accessToken, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(username))
            {
                throw new ArgumentException("Username is missing", nameof(username));
            }

            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new ArgumentException("User ID is missing", nameof(userId));
            }

            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentException("Access token is missing", nameof(accessToken));
            }
        }

        /// <summary>
        /// Rewrites a stored job into a temporary file for the given vendor and returns the file
        /// stream positioned at 0. The file is deleted when that stream is closed, which
        /// FileStreamResult does after sending the response.
        /// </summary>
        private async Task<FileStream> CreateModifiedJobFileStream(Guid jobId, string username, string? displayName, PrinterVendor vendor, CancellationToken cancellationToken)
        {
            // GetTempFileName creates an empty file with a unique name, which the FileStream below
            // opens again with OpenOrCreate.
            string modifiedJobFilePath = Path.GetTempFileName();
            var jobInfo = await jobStore.GetJobInfo(jobId, cancellationToken);
            // Starts from default finishing options and fixed vendor specifics. Only 2D info is
            // applied on top; a 3D job keeps these defaults in its PrintJob.
            var printJob = new PrintJob(jobInfo.Id.ToString(), jobInfo.Id, jobInfo.Title, jobInfo.SpoolerId, new FinishingOptions(), new VendorSpecifics("1000"));
            if (jobInfo is JobInfo2D printJobInfo)
            {
                printJob.Apply(printJobInfo);
            }

            // A printer built just to carry the requested vendor and the "secure" queue into the
            // request. Its empty host and port -1 are passed to the job modifier as given.
            var printer = new Printer("", -1, vendor, DeliveryMethod.Lpr, true, "utf-8", printQueue: "secure", new[] { Tag.WelsarioEnvironment });

            var user = new User(username, displayName);

            // The stored info's kind picks PrintRequest3D or PrintRequest, mirroring the 2D and 3D
            // split made at reception.
            var printRequest = jobInfo is JobInfo3D
                ? new PrintRequest3D(printJob, user, printer, null)
                : new PrintRequest(printJob, user, printer, null);

            // The stored data stream stays open until the method returns, so it outlives the
            // modification below.
            await using var unmodifiedStream = await jobStore.GetJobData(jobInfo.Id, cancellationToken);
            // The factory returns a progress outputter together with the modifier. Both are
            // disposed once Modify finishes, before the result stream is returned.
            var (progressOutputter, jobModifier) = jobModifierFactory.Create(printRequest, new Domain.Job(jobInfo, unmodifiedStream));
            using (progressOutputter)
            using (jobModifier)
            {
                // FileShare.None keeps other openers out while the job is written. DeleteOnClose
                // removes the temp file when the returned stream is closed.
                FileStream modifiedJobStream = new FileStream(modifiedJobFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, bufferSize: 4096, FileOptions.DeleteOnClose);
                await jobModifier.Modify(printRequest, unmodifiedStream, buffer =>
                {
                    // Each chunk the modifier produces is appended and flushed right away, so the
                    // file grows in the same order as the modifier's output.
                    modifiedJobStream.Write(buffer, 0, buffer.Length);
                    modifiedJobStream.Flush();
                });

                // Rewinds after writing so the response body is sent from the start of the
                // modified file.
                modifiedJobStream.Position = 0;
                return modifiedJobStream;
            }
        }

        /// <summary>
        /// Response body of GetTemporaryTokenForJobData, carrying only the new token.
        /// </summary>
        internal readonly record struct JobDataTemporaryTokenRecord(string Token);
    }
}
