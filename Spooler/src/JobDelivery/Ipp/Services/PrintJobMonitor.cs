/*
 * Polls an IPP printer for one job's attributes until the job reaches a final state, then turns
 * that state into a result code. Each round fetches the attributes, retries once after the short
 * interval if the fetch failed, records the completed impression count, and waits before the next
 * round. The wait is short while the job is pending or held and uses the normal interval
 * otherwise. Both intervals are read from the options monitor on each use, so changed settings
 * apply to the next wait.
 */
namespace Spooler.JobDelivery.Ipp.Services;

using Domain;
using Options;
using Extensions;
using global::Ipp.Client;
using global::Ipp.Core.Jobs.Enums;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

internal class PrintJobMonitor : IPrintJobMonitor
{
    private readonly IDelayFactory delayFactory;
    private readonly IOptionsModifiedMonitor<JobDeliveryOptions> deliveryOptionsMonitor;
    private readonly IIppClient ippClient;
    private readonly ILogger<PrintJobMonitor> logger;

    public PrintJobMonitor(
        IIppClient ippClient,
        IDelayFactory delayFactory,
        IOptionsModifiedMonitor<JobDeliveryOptions> deliveryOptionsMonitor,
        ILogger<PrintJobMonitor> logger
    )
    {
        this.ippClient = ippClient;
        this.deliveryOptionsMonitor = deliveryOptionsMonitor;
        this.logger = logger;
        this.delayFactory = delayFactory;
    }

    public async Task<ResultCode> MonitorPrintJobAsync(
        PrintRequest printRequest,
        int jobId,
        string printerUri,
        CancellationToken cancellationToken
    )
    {
        // Carried across rounds only for logging, so a failure message can report the last page
        // count seen.
        var printedPageCount = 0;
        logger.LogDebug("Checking job state {@JobId}", jobId);
        // Because this is a do-while, the printer is queried at least once even when the token is
        // already cancelled. Leaving the loop through cancellation yields Success.
        do
        {
            // Used only in log messages; the printer is queried with the integer jobId.
            var jobGuid = printRequest.PrintJob.JobId;
            var ippJobAttributes = await LoadPrintJobAttributesAsync(printRequest, jobId, printerUri, printedPageCount);

            if (ippJobAttributes is null)
            {
                // Workaround: The printer sometimes temporarily returns a 404 at the very beginning, so retry once
                await delayFactory.CreateDelayAsync(deliveryOptionsMonitor.CurrentValue.IppPrintShortMonitoringInterval, CancellationToken.None);
                ippJobAttributes = await LoadPrintJobAttributesAsync(printRequest, jobId, printerUri, printedPageCount);

                if (ippJobAttributes is null)
                {
                    logger.LogWarning(
                        "Job attributes for job with GUID {@JobGuid} and IPP job ID {@JobId} could not be retrieved. Last known page count is {PrintedPageCount}",
                        jobGuid,
                        jobId,
                        printedPageCount
                    );
                    return ResultCode.UnknownError; // Note: This may not be correct. We are wasting time here, but we must make sure we are not giving false positives.
                }
            }

            // JobImpressionsCompleted is taken as the printed page count.
            printedPageCount = ippJobAttributes.JobImpressionsCompleted;

            // For example, Completed returns Success and Canceled returns CancelledByUser, while
            // Processing falls through to the delay.
            if (ippJobAttributes.JobState.IsFinal())
            {
                logger.LogInformation(
                    "Printed {PageCount} pages of print job with GUID {@JobGuid} via IPP with end state {JobState}",
                    printedPageCount,
                    jobGuid,
                    ippJobAttributes.JobState
                );
                return ippJobAttributes.JobState.ToResultCode();
            }

            logger.LogDebug(
                "Job state of print job with GUID {@JobGuid} is {PrintStatus}, printed {Pages}",
                jobGuid,
                ippJobAttributes.JobState,
                printedPageCount
            );
            // The delays ignore the cancellation token, so a stop request is noticed only after
            // the current wait ends and the loop condition is checked.
            await DelayNextCheckAsync(ippJobAttributes);
        } while (!cancellationToken.IsCancellationRequested);

        // Stop was called
        return ResultCode.Success;
    }

    private async Task DelayNextCheckAsync(IppJobAttributes ippJobAttributes)
    {
        // Pending and PendingHeld use the short interval; every other non-final state, such as
        // Processing, uses the regular one.
        if (ippJobAttributes.JobState is JobState.Pending or JobState.PendingHeld)
        {
            logger.LogDebug(
                "Job is in the state {State}, applying short delay",
                ippJobAttributes.JobState
            );
            await delayFactory.CreateDelayAsync(deliveryOptionsMonitor.CurrentValue.IppPrintShortMonitoringInterval, CancellationToken.None);
        }
        else
        {
            await delayFactory.CreateDelayAsync(deliveryOptionsMonitor.CurrentValue.IppPrintMonitoringInterval, CancellationToken.None);
        }
    }

    /// <summary>
    /// Any exception from the IPP call is logged and turned into null, which the caller treats as a
    /// failed fetch.
    /// </summary>
    private async Task<IppJobAttributes?> LoadPrintJobAttributesAsync(
        PrintRequest printRequest,
        int jobId,
        string printerUri,
        int printedPageCount
    )
    {
        try
        {
            return await ippClient.GetJobAttributes(printerUri, jobId, printRequest.User.UserName);
        }
        catch (Exception exception)
        {
            logger.LogError(
                exception,
                "Job attributes for job with GUID {@JobGuid} and IPP job ID {@JobId} could not be retrieved. Last known page count is {PrintedPageCount}",
                printRequest.PrintJob.JobId,
                jobId,
                printedPageCount
            );
            return null;
        }
    }
}
