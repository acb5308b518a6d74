/*
 * Delivers one print job to its printer. It applies the job info to the request, picks the
 * delivery backend, initializes it, and only then starts the transfer. Print returns a
 * PrintAttempt whose flag tells whether initialization succeeded, together with a task for the
 * final result, so the transfer keeps running after the attempt is returned. The transfer passes
 * the job stream through a stream modifier and a request-driven modifier into the printer's
 * buffer, then finishes the printer. Failures become PrintResult values instead of escaping.
 */
namespace Spooler.JobDelivery.Core;

using Domain;
using JobModification;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Options;

public class JobDeliverer : IJobDeliverer
{
    private readonly IOptionsModifiedMonitor<JobDeliveryOptions> deliveryOptionsMonitor;
    private readonly IJobModificationDecider jobModificationDecider;
    private readonly IJobStreamModifier jobStreamModifier;
    private readonly ILogger<JobDeliverer> logger;
    private readonly IJobModifierFactory modifierFactory;
    private readonly IJobPrinterFactory printerFactory;

    public JobDeliverer(
        IJobStreamModifier jobStreamModifier,
        IJobModifierFactory modifierFactory,
        IJobPrinterFactory printerFactory,
        IJobModificationDecider jobModificationDecider,
        IOptionsModifiedMonitor<JobDeliveryOptions> deliveryOptionsMonitor,
        ILogger<JobDeliverer> logger
    )
    {
        this.jobStreamModifier = jobStreamModifier;
        this.modifierFactory = modifierFactory;
        this.printerFactory = printerFactory;
        this.jobModificationDecider = jobModificationDecider;
        this.deliveryOptionsMonitor = deliveryOptionsMonitor;
        this.logger = logger;
    }

    public async Task<PrintAttempt> Print(PrintRequest request, Job job)
    {
        if (job.Info is JobInfo2D jobInfo2D)
        {
            // Only 2D job info is applied to the print job; other info types leave it as sent.
            request.PrintJob.Apply(jobInfo2D);
        }

        // The finishing-options mode is used only for IPP and IPPS, so every other delivery method
        // gets the enum default.
        request.IppDeliveryFinishingOptionsApplicationMode = request.Printer.DeliveryMethod switch {
            DeliveryMethod.Ipp or DeliveryMethod.Ipps => deliveryOptionsMonitor.CurrentValue.IppDeliveryFinishingOptionsApplicationMode,
            _ => default
        };

        // Saving happens before the printer is created, so the request is saved even when
        // initialization later fails.
        if (deliveryOptionsMonitor.CurrentValue.SaveTickets)
        {
            SaveRequest(request, job);
        }

        var jobPrinter = printerFactory.Create(request);
        // The decision splits the modification work: the printer part goes into initialization and
        // the parser part into the transfer.
        var modificationDecision = jobModificationDecider.MakeDecision(request.PrintJob);
        var initializationResult = await jobPrinter.Initialize(request, modificationDecision.ByPrinter);

        if (initializationResult.ResultCode == ResultCode.Success)
        {
            // The transfer task is started here without being awaited, so the caller receives the
            // attempt while printing continues.
            return new PrintAttempt(true, Print(request, job, jobPrinter, modificationDecision.ByParser));
        }

        // On failed initialization nothing is sent. The result task is already complete and
        // carries the printer's result code and error message.
        return new PrintAttempt(
            false,
            Task.FromResult(
                new PrintResult(
                    request.PrintJob.JobGuid,
                    initializationResult.ResultCode,
                    "Printer was not initiated correctly. " + initializationResult.ErrorMessage,
                    PrintReport.FromRequest(request)
                )
            )
        );
    }

    private void SaveRequest(PrintRequest request, Job job)
    {
        // Saving is best effort: any serialization or file error is logged at debug level and
        // printing goes on.
        try
        {
            var serializedRequest = JsonConvert.SerializeObject(request, Formatting.Indented);

            if (!Directory.Exists(deliveryOptionsMonitor.CurrentValue.PrintedJobPath))
            {
                Directory.CreateDirectory(deliveryOptionsMonitor.CurrentValue.PrintedJobPath);
            }

            // Written as "<job info id>.printRequest" in the configured folder, so a second save
            // for the same id overwrites the file.
            File.WriteAllText(
                Path.Combine(deliveryOptionsMonitor.CurrentValue.PrintedJobPath, $"{job.Info.Id}.printRequest"),
                serializedRequest
            );
        }
        catch (Exception exception)
        {
            logger.LogDebug(exception, "Problem with saving print request {PrintRequest}", request);
        }
    }

    private async Task<PrintResult> Print(
        PrintRequest request,
        Job job,
        IJobPrinter jobPrinter,
        ModificationByParser modificationByParser
    )
    {
        var jobId = request.PrintJob.JobGuid;
        logger.LogInformation("Printing of job with GUID {JobGuid} started.", jobId);

        // The factory returns a scope together with the modifier. Both are disposed when the
        // transfer ends, the modifier first and then the scope.
        var (modifierScope, modifier) = modifierFactory.Create(request, job);

        using (modifierScope)
        using (modifier)
        {
            try
            {
                using var jobStreamModification = jobStreamModifier.ModifyJobStream(job, modificationByParser);
                var modification = modifier.Modify(request, jobStreamModification.ModifiedJobStream, jobPrinter.PrintBuffer);
                // The stream modifier writes into ModifiedJobStream while the modifier reads from
                // it into the printer buffer. Both tasks are awaited together before the printer
                // is finished.
                await Task.WhenAll(jobStreamModification.Writing, modification);

                // Finish runs only after all data has been written, and its result code decides
                // the reported outcome.
                var finishResult = await jobPrinter.Finish();

                if (finishResult.ResultCode == ResultCode.Success)
                {
                    logger.LogInformation("Job with GUID {JobGuid} was printed completely.", jobId);
                }
                else
                {
                    logger.LogError(
                        "Failed to print job with GUID {JobGuid}, reason for failure {ErrorMessage}",
                        jobId,
                        finishResult.ErrorMessage
                    );
                }

                return new PrintResult(jobId, finishResult.ResultCode, finishResult.ErrorMessage, PrintReport.FromRequest(request));
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to print job with GUID {JobGuid}.", jobId);
                // Finish is still called after a failure, but its result is ignored; the outcome
                // is UnknownError carrying the exception message.
                await jobPrinter.Finish();
                return new PrintResult(jobId, ResultCode.UnknownError, e.Message, PrintReport.FromRequest(request));
            }
        }
    }
}
