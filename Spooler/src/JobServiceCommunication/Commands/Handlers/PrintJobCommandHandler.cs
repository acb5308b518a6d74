/*
 * Carries out a print command for one device. It checks the device endpoint, then for each print
 * ticket loads the job info and data, starts delivery and reports Processing to the job service.
 * Deliveries start one after another but are awaited together, each finishing in GetPrintResult,
 * which reports the final status and releases the job data. The command succeeds only if every
 * ticket printed successfully; then, with offline printing enabled, the device is saved as last
 * used and added to the user's recent devices.
 */
using System;
using Spooler.Domain;
using Spooler.Events;
using Spooler.JobDelivery.Core;
using Spooler.JobReception.DeviceRepository;
using Spooler.JobReception.Store;
using Spooler.JobServiceCommunication.Commands.Handling;
using Spooler.JobServiceCommunication.StatusReporting;
using Spooler.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Spooler.Persistence;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Spooler.JobServiceCommunication.Extensions;
using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;
using Job = Spooler.Domain.Job;
using User = WelsaRio.Api.JobService.Models.User;

namespace Spooler.JobServiceCommunication.Commands.Handlers;

internal class PrintJobCommandHandler : ICommandHandler<PrintJobCommand>
{
    private readonly IDeviceRepository deviceRepository;

    private readonly IEventEngine eventEngine;

    private readonly IJobDeliverer jobDeliverer;

    private readonly IJobService jobService;

    private readonly IJobStore jobStore;

    private readonly ILogger<PrintJobCommandHandler> logger;

    private readonly IPerUserRecentDeviceRepository perUserRecentDeviceRepository;

    private readonly ISpoolerInfoProvider spoolerInfoProvider;

    private readonly IOptions<SpoolerOptions> spoolerOptions;

    public PrintJobCommandHandler(
        IJobDeliverer jobDeliverer,
        IJobStore jobStore,
        IJobService jobService,
        IDeviceRepository deviceRepository,
        IEventEngine eventEngine,
        ISpoolerInfoProvider spoolerInfoProvider,
        IPerUserRecentDeviceRepository perUserRecentDeviceRepository,
        IOptions<SpoolerOptions> spoolerOptions,
        ILogger<PrintJobCommandHandler> logger
    )
    {
        this.jobDeliverer    = jobDeliverer;
        this.jobStore        = jobStore;
        this.jobService      = jobService;
        this.deviceRepository= deviceRepository;
        this.eventEngine     = eventEngine;
        this.spoolerInfoProvider = spoolerInfoProvider;
        this.perUserRecentDeviceRepository = perUserRecentDeviceRepository;
        this.spoolerOptions  = spoolerOptions;
        this.logger          = logger;
    }

    public async Task<bool> Handle(PrintJobCommand printJobCommand, CancellationToken cancellationToken)
    {
        // A malformed URI fails the whole command before any ticket is touched or any status is
        // reported; InitiatePrint later builds a Uri from the same string.
        if (!Uri.TryCreate(printJobCommand.Device.PrintingEndpoint, UriKind.Absolute, out var printerEndpoint))
        {
            logger.LogError("Obtained printing endpoint {PrintingEndpoint} is not a valid URI and/or cannot be parsed as such.",
                    printJobCommand.Device.PrintingEndpoint
            );
            return false;
        }
        // Passed by ref, so an event handler can replace printJobCommand, and everything below
        // reads the command as it is after this call.
        eventEngine.EmitEvent("PrintCommandReceived", ref printJobCommand);

        var printTickets = printJobCommand.PrintTickets;

        // Holds one completion task for each ticket whose delivery started; tickets that fail
        // earlier add nothing here and set result to false instead.
        var printings = new List<Task<bool>>(printTickets.Count);
        var result = true;

        foreach (var printTicket in printTickets)
        {
            try
            {
                var jobInfo = await jobStore.GetJobInfo(printTicket.JobId, cancellationToken);
                if (jobInfo == null)
                {
                    logger.LogError("Retrieved invalid job info from job store for job with GUID {JobGuid} from file.", printTicket.JobId);
                    // A missing job is reported as JobNotFound for that ticket only, and the loop
                    // moves on to the next ticket.
                    await ReportPrintStatus(printJobCommand.PrintSessionId, printTicket, PrintStatus.JobNotFound, cancellationToken);
                    result = false;
                    continue;
                }
                // Encoding.GetEncoding throws for an unknown encoding name; that lands in the
                // catch below and marks this ticket Failed.
                var printOperationContinuation = await InitiatePrint(jobInfo, printJobCommand.Device.PrintingEndpoint, printJobCommand.PrintSessionId, printTicket, printJobCommand.Device, printJobCommand.User,
                                                                    Encoding.GetEncoding(printJobCommand.Device.JobEncoding), cancellationToken
                );

                // Not awaited here: each task waits for its own printing while the loop starts the
                // next ticket.
                printings.Add(GetPrintResult(printOperationContinuation, printJobCommand.PrintSessionId, printTicket, printJobCommand.Device, cancellationToken));
            }
            catch (Exception e)
            {
                // Any failure while loading or starting a ticket is reported as Failed for that
                // ticket and does not stop the others.
                result = false;
                logger.LogError(e, "Could not print a print job {JobGuid}.", printTicket.JobId);
                await ReportPrintStatus(printJobCommand.PrintSessionId, printTicket, PrintStatus.Failed, cancellationToken);
            }
        }

        // With no tickets, WhenAll on an empty list completes and All returns true, so result
        // stays true. Example: three tickets where one is JobNotFound and two print successfully
        // give false.
        result &= (await Task.WhenAll(printings)).All(i => i);

        if (result && spoolerOptions.Value.OfflinePrintEnabled)
        {   
            logger.LogDebug("Saving last used printer: {@Device}", printJobCommand.Device);
            await deviceRepository.SaveLastUsedDevice(printJobCommand.Device);
            // Without a username the per-user cache has no key, so only the last-used device is
            // saved.
            if (printJobCommand.User?.Username != null)
            {
                await perUserRecentDeviceRepository.UpdateCache(printJobCommand.User.Username, new[] { new RecentDevice(printJobCommand.Device, DateTime.UtcNow) });
            }
        }

        return result;
    }

    /// <summary>
    /// Pairs the started attempt with the job data it reads, so the data is disposed only after
    /// printing finishes, not when InitiatePrint returns.
    /// </summary>
    private record struct PrintOperationContinuation(
        PrintAttempt PrintAttempt,
        IAsyncDisposable JobData
    );

    /// <summary>
    /// Loads the job data, builds the request from the ticket, job info, endpoint, encoding, vendor
    /// and optional user, hands the job to the deliverer and reports Processing. It returns once
    /// the attempt exists; the outcome is awaited later through PrintAttempt.Printing.
    /// </summary>
    private async Task<PrintOperationContinuation> InitiatePrint(JobInfo jobInfo, string printerEndpoint, Guid? printSessionId, PrintTicket printTicket, Device device, User? user, Encoding jobEncoding, CancellationToken cancellationToken)
    {
        logger.LogInformation("Received print request for job {JobGuid}.", jobInfo.Id);

        var jobData = await jobStore.GetJobData(printTicket.JobId, cancellationToken);
        var printRequest = printTicket.ToPrintRequest(jobInfo, new Uri(printerEndpoint), jobEncoding, device.Vendor.Value, user);
        var job = new Job(jobInfo, jobData);

        var printAttempt = await jobDeliverer.Print(printRequest, job);

        // Reported only after Print returns, so a throw from Print skips it and the caller reports
        // Failed instead.
        await ReportPrintStatus(printSessionId, printTicket, PrintStatus.Processing, cancellationToken);

        return new PrintOperationContinuation(printAttempt, jobData);
    }

    private async Task<bool> GetPrintResult(PrintOperationContinuation printOperationContinuation, Guid? printSessionId, PrintTicket printTicket, Device device, CancellationToken cancellationToken)
    {
        // Disposes the job data when this method exits, whether the printing completes or throws.
        await using var _ = printOperationContinuation.JobData;
        var printResult = await printOperationContinuation.PrintAttempt.Printing;
        await ReportPrintStatus(printSessionId, printTicket, printResult.ResultCode.ToPrintStatus(), cancellationToken);

        LogPrintResult(printResult, printTicket, device);

        // Only Success counts; PrinterNotAvailable, Failure and CancelledByUser all make the
        // command's result false.
        return printResult.ResultCode == ResultCode.Success;
    }

    private void LogPrintResult(PrintResult printResult, PrintTicket printTicket, Device device)
    {
        switch (printResult.ResultCode)
        {
            case ResultCode.Success:
                logger.LogInformation("Print job {JobGuid} has been successfully printed.", printTicket.JobId);
                break;
            case ResultCode.PrinterNotAvailable:
                logger.LogWarning("Printer {PrinterEndpoint} is not available.", device.PrintingEndpoint);
                break;
            case ResultCode.Failure:
                logger.LogError("Print job {JobGuid} could not been printed.", printTicket.JobId);
                break;
            case ResultCode.CancelledByUser:
                logger.LogWarning("Print job {JobGuid} cancelled by user.", printTicket.JobId);
                break;
            default:
                logger.LogError("Received unrecognized result code {ResultCode}.", printResult.ResultCode);
                break;
        }
    }

    /// <summary>
    /// Sends a status update for one job, tagged with this spooler's details. Without a session id
    /// nothing is sent, and exceptions from UpdatePrintSessionAsync are logged rather than
    /// rethrown.
    /// </summary>
    private async Task ReportPrintStatus(Guid? printSessionId, PrintTicket printTicket, PrintStatus printStatus, CancellationToken cancellationToken)
    {
        logger.LogInformation("Reporting print status {PrintStatus} for job {JobGuid}", printStatus, printTicket.JobId);

        var printSession = new PrintSession
        {
            PrintJobStatuses = new List<PrintJobStatus>
            {
                new()
                {
                    JobId    = printTicket.JobId,
                    Progress = null,
                    Status   = printStatus
                }
            },
            SpoolerDetails = spoolerInfoProvider.RetrieveDetails()
        };

        // The session object is built before this check, so RetrieveDetails runs even when nothing
        // is sent.
        if (!printSessionId.HasValue)
        {
            logger.LogError("Print ticket {@PrintTicket} has no session id.", printTicket);
            return;
        }

        try
        {
            await jobService.UpdatePrintSessionAsync(printSessionId.Value, printSession, cancellationToken);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Print status {PrintStatus} for job {JobGuid} could not be reported.", printStatus, printTicket.JobId);
        }
    }
}
