/*
 * Sends a job ticket, mapped from the context's JobInfo, to the job service with the context's
 * access token. Validate stores JobInfo and AccessToken in properties for Execute, which returns
 * the service's result, or false on an HTTP error. A 401 or 403 response also puts
 * ShowUndeliveredJobNotificationCommandErrorCode.AccessDenied into the context under "ErrorCode".
 */
using AutoMapper;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Rest;
using Pipeline.Context;
using Pipeline.Steps;
using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;
using WelsaRio.Api.Spooler.Models;
using Spooler.Domain;
using TorleTec.Logging.Keywords;
using Spooler.JobServiceCommunication.Extensions;

namespace Spooler.ReceivingPipeline.Steps
{
    internal class SendJobTicketStep : PipelineStep
    {
        private readonly IJobService jobService;

        private JobInfo JobInfo { get; set; }
        private string AccessToken { get; set; }
        private readonly IMapper mapper;

        public override bool CancelPipelineOnError { get; protected set; } = true;

        public SendJobTicketStep(IJobService jobService, IMapper mapper, ILogger<SendJobTicketStep> logger) : base(logger)
        {
            this.jobService = jobService;
            this.mapper = mapper;
        }

        protected override bool Validate(IPipelineContext context)
        {
            // JobInfo must be present and of the right type, but for the token only its presence
            // is checked.
            if (!context.TryGetKeyAndCheckType("JobInfo", out JobInfo jobInfo))
            {
                return false;
            }

            if (!context.Items.TryGetValue("AccessToken", out var accessToken))
            {
                return false;
            }

            JobInfo = jobInfo;
            // A token value that is not a string becomes null here instead of failing validation.
            AccessToken = accessToken as string;
            return true;
        }

        protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            // Guards against Execute running without a successful Validate on this instance.
            if (JobInfo is null)
            {
                logger.LogError("Job Info is null. It looks like it could not be withdrawn from the context");
                return false;
            }

            try
            {
                return await SendJobTicket(AccessToken, cancellationToken);
            }
            catch (HttpOperationException ex) when (ex.Response.StatusCode
                                                    is System.Net.HttpStatusCode.Unauthorized or System.Net.HttpStatusCode.Forbidden)
            {
                logger.LogError(ex,
                "Job ticket for job with GUID {JobGuid} could not be sent because the client is not authorized properly",
                JobInfo.Id);
                // Only these two status codes record an error code; other HTTP failures do not
                // write "ErrorCode".
                context.Items["ErrorCode"] = ShowUndeliveredJobNotificationCommandErrorCode.AccessDenied;
                return false;
            }
            catch (HttpOperationException ex)
            {
                logger.LogError(ex, "Job ticket for job with GUID {JobGuid} could not be sent",
                JobInfo.Id);
                return false;
            }

        }

        protected async Task<bool> SendJobTicket(string accessToken, CancellationToken cancellationToken = default)
        {
            var jobTicket = mapper.Map<JobInfo, JobTicket>(JobInfo);
            // As with the spooler metadata, a null billing code id is replaced by 0.
            if (jobTicket.OriginBillingCodeId == null)
            {
                jobTicket.OriginBillingCodeId = 0L;
            }

            logger.LogInformation("Sending print job ticket {@JobTicket}. {LogId}", jobTicket, LogId.SpoolerSendJobTicket);
            // The service's boolean result decides the return value, and each outcome is logged
            // with the full ticket.
            if (await jobService.SendJobTicket(jobTicket, accessToken, cancellationToken))
            {
                logger.LogInformation("Print job ticket for job with GUID {JobGuid} sent {@JobTicket}. {LogId}", jobTicket.JobId, jobTicket, LogId.SpoolerJobTicketSent);
                return true;
            }

            logger.LogError("Print job ticket could not be sent {@JobTicket}", jobTicket);
            return false;
        }
    }
}
