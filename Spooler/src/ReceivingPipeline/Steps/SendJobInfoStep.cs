/*
 * Maps the context's JobInfo to PrintJobMetadata and sends it to the remote spooler service under
 * the context's access token. When the service rejects the call with an HTTP error, the step tells
 * the client service that the job was undelivered, naming the receiving user and the job title,
 * and then fails. Validate fills the jobInfo and accessToken fields that Execute uses.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;
using WelsaRio.Api.Spooler;
using WelsaRio.Api.Spooler.Models;
using Spooler.Client.Connections;
using Spooler.Domain;

namespace Spooler.ReceivingPipeline.Steps;

internal class SendJobInfoStep : PipelineStep
{
    private readonly IClientService clientService;
    private readonly IMapper mapper;
    private readonly ISpooler spooler;

    private string accessToken;
    private JobInfo jobInfo;

    public override bool CancelPipelineOnError { get; protected set; } = true;

    public SendJobInfoStep(ISpooler spooler, IMapper mapper, IClientService clientService,
        ILogger<SendJobInfoStep> logger) : base(logger)
    {
        this.spooler = spooler;
        this.mapper = mapper;
        this.clientService = clientService;
    }

    protected override bool Validate(IPipelineContext context)
    {
        return context.TryGetKeyAndCheckType("JobInfo", out jobInfo) &&
               context.TryGetKeyAndCheckType("AccessToken", out accessToken);
    }

    protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
    {
        var printJobMetadata = mapper.Map<PrintJobMetadata>(jobInfo);
        // A missing billing code id is sent as 0 rather than null.
        if (printJobMetadata.OriginBillingCodeId == null)
        {
            printJobMetadata.OriginBillingCodeId = 0L;
        }
        try
        {
            logger.LogInformation("Send print job metadata for job with GUID {JobGuid} to Server Spooler.", jobInfo.Id);
            await spooler.WithToken(accessToken).SendPrintJobMetadataAsync(jobInfo.Id, printJobMetadata, cancellationToken);
        }
        catch (Microsoft.Rest.HttpOperationException ex)
        {
            logger.LogError(ex, "Print job metadata for job with GUID {JobGuid} could not be sent.", jobInfo.Id);
            await clientService.SendUndeliveredPrintJobNotification(jobInfo.ReceivedUserName,
                jobInfo.Title,
                null);
            return false;            
        }

        return true;
    }
}
