/*
 * Sends a print job to a network printer over IPP across three calls: Initialize, PrintBuffer any
 * number of times, then Finish. Initialize builds the printer URI, reads the printer attributes
 * and polls until the printer accepts jobs. It then opens a chunked HTTP POST and writes the
 * serialized IPP operation header into it. PrintBuffer appends document bytes to that open stream,
 * and Finish closes it and parses the printer's IPP reply. When monitoring is enabled and the
 * printer lists Create-Job, a job is created first, monitoring starts in Initialize and
 * Send-Document carries the data. Otherwise Print-Job is used and monitoring starts in Finish. The
 * fields set by Initialize are read by the later calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Ipp.Client;
using Ipp.Client.Operations;
using Ipp.Converter;
using Ipp.Converter.Exceptions;
using Ipp.Core;
using Ipp.Core.Extensions;
using Ipp.Core.Printers;
using Ipp.Core.Printers.Attributes;
using Ipp.Core.Printers.Enums;
using Microsoft.Extensions.Logging;
using Spooler.Domain;
using Spooler.JobDelivery.Core;
using Spooler.JobDelivery.Ipp.Services;
using Spooler.JobModification;
using Spooler.Options;

namespace Spooler.JobDelivery.Ipp
{
    public class IppJobPrinter : IJobPrinter
    {
        /// <summary>
        /// Document format declared in every Print-Job and Send-Document header built here.
        /// </summary>
        private const string documentMimeType = "application/octet-stream";

        /// <summary>
        /// Initialize cuts job titles to at most this many characters before they go into an IPP
        /// header.
        /// </summary>
        private const int jobTitleMaxLength = 255;

        /// <summary>
        /// Read through CurrentValue at each use, so a changed option applies from its next read
        /// onward.
        /// </summary>
        protected readonly IOptionsModifiedMonitor<JobDeliveryOptions> deliveryOptionsMonitor;

        private readonly IIppClient ippClient;

        protected readonly ILogger<IppJobPrinter> logger;

        private readonly IMapper mapper;

        private readonly IPrintJobMonitor printJobMonitor;

        /// <summary>
        /// Set in Initialize and used only in log and result messages.
        /// </summary>
        private Guid jobGuid;

        /// <summary>
        /// Assigned only on the Create-Job path of Initialize; Finish awaits it only when
        /// monitoring is enabled and supportsCreateJob is true.
        /// </summary>
        private Task<ResultCode> monitorTask;
        /// <summary>
        /// Built once per job in Initialize and used by every later request and log line.
        /// </summary>
        private string printerUri;

        /// <summary>
        /// Kept from Initialize so the finishing options and the monitor calls can read the job and
        /// printer data later.
        /// </summary>
        private PrintRequest printRequest;

        /// <summary>
        /// The POST that carries the job; SendDocument or PrintJob creates it, and Finish reads its
        /// response.
        /// </summary>
        private WebRequest printWebRequest;

        /// <summary>
        /// Request stream of printWebRequest. The IPP header is written during Initialize,
        /// PrintBuffer appends document bytes, and Finish disposes it to end the body.
        /// </summary>
        private Stream sendingDocumentStream;

        /// <summary>
        /// Written only inside the monitoring branch of Initialize; Finish reads it only when
        /// monitoring is enabled, to decide where monitoring starts.
        /// </summary>
        private bool supportsCreateJob;

        public IppJobPrinter(IIppClient ippClient,
                             IMapper mapper,
                             IPrintJobMonitor printJobMonitor,
                             IOptionsModifiedMonitor<JobDeliveryOptions> deliveryOptionsMonitor,
                             ILogger<IppJobPrinter> logger)
        {
            this.ippClient = ippClient;
            this.mapper = mapper;
            this.deliveryOptionsMonitor = deliveryOptionsMonitor;
            this.logger = logger;
            this.printJobMonitor = printJobMonitor;
        }

        /// <summary>
        /// Scheme used to build the printer URI and to detect a queue value that is already a full
        /// URI; subclasses can override it.
        /// </summary>
        protected virtual string TransportProtocol => "http";

        /// <summary>
        /// Returns Success once the request stream is open and holds the operation header, ready
        /// for PrintBuffer. A printer that is not ready gets IsPrinterReady's result, and a failed
        /// Create-Job gets ServerError. Exceptions thrown inside the try become ServerError.
        /// Exceptions from the first attribute fetch or from IsPrinterReady reach the caller.
        /// </summary>
        public async Task<PrinterActionResult> Initialize(PrintRequest request, ModificationByPrinter modification)
        {
            // Range slice keeps the first min(length, 255) characters: a 300-character title
            // becomes its first 255, while a 10-character title stays whole.
            var truncatedTitle = request.PrintJob.JobTitle[..Math.Min(request.PrintJob.JobTitle.Length, jobTitleMaxLength)];

            printRequest = request;
            jobGuid = request.PrintJob.JobGuid;

            logger.LogInformation("Printing job {JobGuid} at printer {DeviceHost}. Sending over IPP.",
                                  jobGuid,
                                  request.Printer.HostName);

            printerUri = GetPrinterUri(request.Printer.HostName, request.Printer.Port, request.Printer.PrintQueue);
            // These attributes feed the readiness check, the Create-Job support check and the
            // finishing options.
            var ippPrinterAttributes = await ippClient.GetPrinterAttributes(printerUri);

            // May poll the printer repeatedly for up to IppPrintMonitoringTimeout before
            // returning.
            var checkResult = await IsPrinterReady(ippPrinterAttributes, printerUri);
            if(checkResult.ResultCode != ResultCode.Success)
            {
                return checkResult;
            }

            try
            {
                if(deliveryOptionsMonitor.CurrentValue.IppPrintMonitoringEnabled)
                {
                    logger.LogDebug("Ipp monitoring enabled, getting supported printer operations for {DeviceHost}",
                                    request.Printer.HostName);
                    // Only evaluated when monitoring is enabled, so with monitoring off the
                    // Print-Job path is always taken.
                    supportsCreateJob = await SupportsCreateJob(ippPrinterAttributes);
                    logger.LogDebug("Printer {DeviceHost} {supports} CreateJob operation",
                                    request.Printer.HostName,
                                    supportsCreateJob ? "supports" : "does not support");
                    if(supportsCreateJob)
                    {
                        // Finishing options are applied to this Create-Job message. A null result
                        // means the request failed or the printer answered with an unsuccessful
                        // status.
                        var jobId = await CreateJob(printerUri, request.User.UserName, modification, ippPrinterAttributes);

                        if(!jobId.HasValue)
                        {
                            return new PrinterActionResult(ResultCode.ServerError,
                                "Failed to acquire Job Id from " + printerUri + " using CreateJob operation");
                        }

                        // The token cancels after IppPrintMonitoringTimeout, counted from now,
                        // whether or not Finish has been called by then.
                        var monitorCancellation = new CancellationTokenSource();
                        monitorCancellation.CancelAfter(deliveryOptionsMonitor.CurrentValue.IppPrintMonitoringTimeout);

                        // Started before any document data is sent and not awaited here; Finish
                        // awaits it after the printer has answered Send-Document.
                        monitorTask = printJobMonitor.MonitorPrintJobAsync(printRequest,
                                                                           jobId.Value,
                                                                           printerUri,
                                                                           monitorCancellation.Token);

                        // Leaves the request stream open with the Send-Document header written, so
                        // that PrintBuffer can append the document after it.
                        SendDocument(request.User.UserName, truncatedTitle, jobId.Value, modification, ippPrinterAttributes);

                        return new PrinterActionResult(ResultCode.Success, "");
                    }
                }

                // Reached when monitoring is disabled or the printer does not list Create-Job.
                logger.LogDebug("Ipp monitoring on {DeviceHost} not started during initialization.",
                                request.Printer.HostName);
                // Print-Job sends the job attributes and the document in one request, so the job
                // id is only known from Finish's response.
                PrintJob(request.User.UserName, truncatedTitle, modification, ippPrinterAttributes);

                return new PrinterActionResult(ResultCode.Success, "");
            }
            catch(Exception e)
            {
                logger.LogError(e,
                                "Unable to verify availability of printer with uri {PrinterUri}. Job GUID {JobGuid}.",
                                printerUri,
                                jobGuid);

                return new PrinterActionResult(ResultCode.ServerError,
                                               "Unable to verify availability of printer with uri " + printerUri + ".");
            }
        }

        /// <summary>
        /// Writes synchronously into the stream opened by Initialize; Initialize must have returned
        /// Success first, since only that path opens the stream.
        /// </summary>
        public void PrintBuffer(byte[] buffer)
        {
            sendingDocumentStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Returns Success when the IPP status is successful and monitoring is off, the monitor's
        /// result when monitoring is on, and ServerError otherwise. WebException and
        /// IppConverterException are logged and turned into ServerError; other exceptions reach the
        /// caller.
        /// </summary>
        public async Task<PrinterActionResult> Finish()
        {
            // Must come before GetResponse: disposing the stream completes the chunked request
            // body so the printer's reply can be read.
            sendingDocumentStream.Dispose();

            HttpWebResponse printerResponse = null;
            // Stays ServerError unless a successful IPP status is parsed; the final return uses it
            // after a caught exception.
            var resultCode = ResultCode.ServerError;

            try
            {
                // Blocking call; connection failures and HTTP errors surface as WebException and
                // are caught below.
                printerResponse = (HttpWebResponse)printWebRequest.GetResponse();
                var message = await IppMessage.Parse(printerResponse.GetResponseStream());

                // A reply without a status code counts as a failure.
                if(message.StatusCode is not null && message.StatusCode.Value.IsSuccessful())
                {
                    resultCode = ResultCode.Success;

                    if(deliveryOptionsMonitor.CurrentValue.IppPrintMonitoringEnabled)
                    {
                        // Print-Job path: the job id only exists in this response, so monitoring
                        // starts here and Finish waits for its result.
                        if(!supportsCreateJob)
                        {
                            logger.LogDebug("Ipp monitoring on {DeviceHost} starting during Finish.",
                                            printerUri);

                            var jobId = IppOperation.ParseIntegerAttribute(message.JobAttributes, "job-id");

                            var monitorCancellation = new CancellationTokenSource();
                            monitorCancellation.CancelAfter(deliveryOptionsMonitor.CurrentValue.IppPrintMonitoringTimeout);

                            var resultType = await printJobMonitor.MonitorPrintJobAsync(printRequest,
                                                                                        jobId,
                                                                                        printerUri,
                                                                                        monitorCancellation.Token);

                            return new PrinterActionResult(resultType, "");
                        }

                        // Create-Job path: waits for the monitor started in Initialize, which may
                        // already have finished or been cancelled by its timeout.
                        var monitoringResult = await monitorTask;

                        return new PrinterActionResult(monitoringResult, "");
                    }
                }
                else
                {
                    return new PrinterActionResult(resultCode,
                        $"Unable to deliver job to the printer. Printer returned IPP status {message.StatusCode}] Job {jobGuid}.");
                }
            }
            catch(WebException e)
            {
                logger.LogError(e,
                                "Job could not be delivered to the printer. Unable to communicate with printer via uri {PrinterUri}. Job with GUID {JobGuid}.",
                                printerUri,
                                jobGuid);
            }
            catch(IppConverterException e)
            {
                logger.LogError(e,
                                "Printer did not return valid IPP response message. HTTP status code {StatusCode}. Job with GUID {JobGuid}.",
                                printerResponse?.StatusCode,
                                jobGuid);
            }
            finally
            { 
                printerResponse?.Dispose();
            }

            // Reached with Success when the status was successful and monitoring is disabled, and
            // with ServerError after a caught exception; the message text is the same in both
            // cases.
            return new PrinterActionResult(resultCode, $"Unable to deliver job to the printer. Job {jobGuid}.");
        }

        /// <summary>
        /// Maps each domain finishing option that is not Unset to an IPP finishing value and keeps
        /// only values the printer lists. The order is binding, stapling, folding, punching. For
        /// example, stapling set, the other three Unset and the mapped stapling value supported
        /// gives a one-element list. A printer listing none of the mapped values gives an empty
        /// list.
        /// </summary>
        internal static ICollection<FinishingsSupported> RetrieveSupportedIppFinishingOptions(
            FinishingOptions printJobFinishingOptions,
            ICollection<FinishingsSupported> finishingOptionsSupportedByPrinter,
            IMapper localMapper)
        {
            List<FinishingsSupported> supportedFinishingOptions = new();

            // Local function closes over the printer's list and the result list, so each check
            // adds straight into the returned collection.
            void AddFinishingOptionsIfSupported(FinishingsSupported ippFinishingOption)
            {
                if(finishingOptionsSupportedByPrinter.Contains(ippFinishingOption))
                {
                    supportedFinishingOptions.Add(ippFinishingOption);
                }
            }

            // Unset options are skipped without calling the mapper.
            if(printJobFinishingOptions.Binding != Binding.Unset)
            {
                AddFinishingOptionsIfSupported(
                    localMapper.Map<Binding, FinishingsSupported>(printJobFinishingOptions.Binding));
            }

            if(printJobFinishingOptions.Stapling != Stapling.Unset)
            {
                AddFinishingOptionsIfSupported(
                    localMapper.Map<Stapling, FinishingsSupported>(printJobFinishingOptions.Stapling));
            }

            if(printJobFinishingOptions.Folding != Folding.Unset)
            {
                AddFinishingOptionsIfSupported(
                    localMapper.Map<Folding, FinishingsSupported>(printJobFinishingOptions.Folding));
            }

            if(printJobFinishingOptions.Punching != Punching.Unset)
            {
                AddFinishingOptionsIfSupported(
                    localMapper.Map<Punching, FinishingsSupported>(printJobFinishingOptions.Punching));
            }

            return supportedFinishingOptions;
        }

        /// <summary>
        /// Opens the POST and writes a Send-Document header referring to the job id returned by
        /// Create-Job. Finishing options are applied to the Create-Job message, not to this one.
        /// </summary>
        protected virtual void SendDocument(string userName,
                                            string jobTitle,
                                            int jobId,
                                            ModificationByPrinter modification,
                                            IppPrinterAttributes ippPrinterAttributes)
        {
            logger.LogDebug("Sending SendDocument operation to {printerUri}.", printerUri);
            printWebRequest = CreateWebRequest(printerUri);
            // Opening the request stream connects to the printer; a failure here throws into
            // Initialize's catch and yields ServerError.
            sendingDocumentStream = printWebRequest.GetRequestStream();

            var ipppMessage = SendDocumentOperation.CreateIppMessage(printerUri,
                                                                     userName,
                                                                     jobTitle,
                                                                     documentMimeType,
                                                                     jobId,
                                                                     deliveryOptionsMonitor.CurrentValue.IppVersion);

            // Blocks until the header is written, because PrintBuffer must append the document
            // after a complete header.
            ipppMessage.Serialize(sendingDocumentStream).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Like SendDocument, but builds a Print-Job header that also carries the finishing
        /// options.
        /// </summary>
        protected virtual void PrintJob(string userName,
                                        string jobTitle,
                                        ModificationByPrinter modification,
                                        IppPrinterAttributes ippPrinterAttributes)
        {
            logger.LogDebug("Sending PrintJob operation to {printerUri}.", printerUri);
            printWebRequest = CreateWebRequest(printerUri);
            sendingDocumentStream = printWebRequest.GetRequestStream();

            var ippMessage = PrintJobOperation.CreateIppMessage(printerUri,
                                                                userName,
                                                                jobTitle,
                                                                documentMimeType,
                                                                deliveryOptionsMonitor.CurrentValue.IppVersion);

            // Must run before serialization so the added attributes become part of the header
            // written to the printer.
            ApplyFinishingOptionsIfRequired(ippMessage, modification, ippPrinterAttributes);

            ippMessage.Serialize(sendingDocumentStream).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Changes the message only when the request asks for finishing options to be applied
        /// through IPP; in any other mode the header goes out without them.
        /// </summary>
        private void ApplyFinishingOptionsIfRequired(IppMessage ippMessage,
                                                     ModificationByPrinter modification,
                                                     IppPrinterAttributes ippPrinterAttributes)
        {
            if(printRequest.IppDeliveryFinishingOptionsApplicationMode == FinishingOptionsApplicationMode.Ipp)
            {
                // The printer's supported finishings are copied into an array and used as the
                // filter for the requested options.
                var attributes = RetrieveSupportedIppFinishingOptions(
                    printRequest.PrintJob.FinishingOptions,
                    ippPrinterAttributes.FinishingsSupported.ToArray(),
                    mapper);

                var ippMessageWithFinishingOptionsApplied =
                    IppOperationBuilder.ApplyFinishingOptions(ippMessage, attributes);

                var ippMessageWithCopiesApplied =
                    IppOperationBuilder.ApplyCopies(ippMessageWithFinishingOptionsApplied,
                                                    printRequest.PrintJob.FinishingOptions.CopiesCount);

                // Monochrome when black-and-white is forced or the printer reports no color
                // support. A null ColorSupported counts as color, so ForceBw false with
                // ColorSupported null gives "color".
                IppOperationBuilder.ApplyPrintColorMode(ippMessageWithCopiesApplied,
                                                        printRequest.PrintJob.FinishingOptions.ForceBw ||
                                                        ippPrinterAttributes.ColorSupported == false
                                                            ? "monochrome"
                                                            : "color");

                // Comparing a nullable with true treats an unreported attribute as unsupported, so
                // sides are then left out.
                if(ippPrinterAttributes.SidesSupported == true)
                {
                    IppOperationBuilder.ApplySides(ippMessage,
                                                   MapDomainSidesToIppSides(printRequest.PrintJob.FinishingOptions.Side));
                }

                // Pattern binds pageRange only when a range is requested. An open end maps to
                // int.MaxValue, so First 3 with Last null becomes 3 to 2147483647.
                if(modification.ApplyPageRange is {} pageRange && ippPrinterAttributes.PageRangesSupported == true)
                {
                    IppOperationBuilder.ApplyPageRange(ippMessage, pageRange.First, pageRange.Last ?? int.MaxValue);
                }
            }
        }

        /// <summary>
        /// Unset and any value not listed map to null.
        /// </summary>
        internal static string? MapDomainSidesToIppSides(SideFinishingOption sideFinishingOption)
        {
            return sideFinishingOption switch
                   {
                       SideFinishingOption.Unset => null,
                       SideFinishingOption.Simplex => "one-sided",
                       SideFinishingOption.DuplexLongEdge => "two-sided-long-edge",
                       SideFinishingOption.DuplexShortEdge => "two-sided-short-edge",
                       _ => null
                   };
        }

        /// <summary>
        /// Sends Create-Job with the finishing options and returns the job-id from a successful
        /// reply, or null. Errors while reading or parsing the reply are logged and return null.
        /// Errors while writing the request body propagate to Initialize's catch.
        /// </summary>
        protected virtual async Task<int?> CreateJob(
            string printerUri,
            string username,
            ModificationByPrinter modification,
            IppPrinterAttributes ippPrinterAttributes)
        {
            logger.LogDebug("Sending CreateJob operation to {printerUri}.", printerUri);
            var createJobRequest = CreateWebRequest(printerUri);

            var ippStateMessage = CreateJobOperation.CreateIppMessage(
                printerUri,
                username,
                deliveryOptionsMonitor.CurrentValue.IppVersion);

            ApplyFinishingOptionsIfRequired(ippStateMessage, modification, ippPrinterAttributes);

            // Disposing the request stream completes the request body before the response is
            // requested.
            await using(var requestStream = await createJobRequest.GetRequestStreamAsync())
            {   
                await ippStateMessage.Serialize(requestStream);
            }

            try
            {
                using var response = await createJobRequest.GetResponseAsync();
                var message = await IppMessage.Parse(response.GetResponseStream());

                if(message.StatusCode is not null && message.StatusCode.Value.IsSuccessful())
                {
                    // The job id is taken from the reply's job attributes group.
                    return IppOperation.ParseIntegerAttribute(message.JobAttributes, "job-id");
                }
                else
                {
                    logger.LogError("CreateJob command on {printerUri} returned unsuccessful status code {statusCode}",
                                    printerUri,
                                    message.StatusCode?.ToString() ?? string.Empty);

                    return null;
                }
            }
            catch(Exception exception)
            {
                logger.LogError(exception,
                                "Failed to create a job on {printerUri} using CreateJob command",
                                printerUri);
                return null;
            }
        }

        private string GetPrinterUri(string hostName, int port, string ippQueue)
        {
            if(ippQueue.StartsWith($"{TransportProtocol}:"))
            {
                return ippQueue;
            }

            return $"{TransportProtocol}://{hostName}:{port}/{ippQueue}";
        }

        /// <summary>
        /// Completes synchronously: it only checks whether operations-supported lists Create-Job.
        /// It is virtual so subclasses can replace the check.
        /// </summary>
        protected virtual async Task<bool> SupportsCreateJob(IppPrinterAttributes ippPrinterAttributes)
        {
            return ippPrinterAttributes.OperationsSupported.Contains(OperationId.CreateJob);
        }

        /// <summary>
        /// Polls while the printer is neither stopped nor accepting, refreshing attributes every
        /// IppPrintMonitoringInterval until IppPrintMonitoringTimeout has passed. With a 60s
        /// timeout and a 10s interval, that is about six refreshes. A stopped printer, a timeout or
        /// a failed refresh returns TryAgain; only an accepting printer returns Success.
        /// </summary>
        protected virtual async Task<PrinterActionResult> IsPrinterReady(IppPrinterAttributes ippPrinterAttributes,
                                                                         string printerUri)
        {
            // Counts checks including the first one; it is used only in log messages.
            var retries = 1;
            var waitStarted = DateTime.UtcNow;

            var state = this.GetPrinterState(ippPrinterAttributes);

            logger.LogDebug("Checking printer {printerUri} state, {attempt}", printerUri, retries);
            while(state == PrinterJobReceptionMood.ThereIsStillHope
                  && DateTime.UtcNow - waitStarted < deliveryOptionsMonitor.CurrentValue.IppPrintMonitoringTimeout)
            {
                await Task.Delay(deliveryOptionsMonitor.CurrentValue.IppPrintMonitoringInterval);
                retries++;
                logger.LogDebug("Checking printer {printerUri} state, {attempt}", printerUri, retries);

                try
                {
                    var attributes = await ippClient.GetPrinterAttributes(printerUri);

                    state = this.GetPrinterState(attributes);
                }
                catch(Exception e)
                {
                    logger.LogError(e,
                                    "Could not get response from the printer {printerUri}, {attempt}",
                                    printerUri,
                                    retries);
                    return new PrinterActionResult(ResultCode.TryAgain, "Could not get response from the printer.");
                }
            }

            // Covers both a stopped printer and a printer still undecided when the timeout ran
            // out.
            if(state != PrinterJobReceptionMood.GiveMeSomeJobs)
            {
                logger.LogWarning("Printer {printerUri} is not ready to print job.", printerUri);

                return new PrinterActionResult(ResultCode.TryAgain, "");
            }

            return new PrinterActionResult(ResultCode.Success, "");
        }

        /// <summary>
        /// A stopped state wins even when the printer also reports that it is accepting jobs.
        /// </summary>
        private PrinterJobReceptionMood GetPrinterState(IppPrinterAttributes ippPrinterAttributes)
        {
            if(ippPrinterAttributes.PrinterState == PrinterState.Stopped)
            {
                return PrinterJobReceptionMood.NoWay;
            }

            if(this.IsPrinterAcceptingJobs(ippPrinterAttributes))
            {
                return PrinterJobReceptionMood.GiveMeSomeJobs;
            }

            return PrinterJobReceptionMood.ThereIsStillHope;
        }

        /// <summary>
        /// Returns printer-is-accepting-jobs when the printer sends it, and true when the attribute
        /// is absent. The queued job count only changes which log message is written.
        /// </summary>
        private bool IsPrinterAcceptingJobs(IppPrinterAttributes ippPrinterAttributes)
        {
            if(ippPrinterAttributes.PrinterIsAcceptingJobs.HasValue)
            {
                this.logger.LogDebug("Printer has sent printer-is-accepting-jobs, {printerState}",
                                     ippPrinterAttributes.PrinterState);
                if(ippPrinterAttributes.PrinterIsAcceptingJobs.Value)
                {
                    // A count of -1 only chooses the log message without the queue length.
                    if(ippPrinterAttributes.QueuedJobCount == -1)
                    {
                        this.logger.LogInformation("Printer is accepting jobs");
                    }
                    else
                    {
                        this.logger.LogInformation("Printer is accepting jobs, {queueLength}",
                                                   ippPrinterAttributes.QueuedJobCount);
                    }

                    return true;
                }

                if(ippPrinterAttributes.QueuedJobCount == -1)
                {
                    this.logger.LogInformation("Printer is not able to receive job");
                }
                else
                {
                    this.logger.LogInformation("Printer is not able to receive job, {queueLength}",
                                               ippPrinterAttributes.QueuedJobCount);
                }

                return false;
            }

            this.logger.LogDebug("Printer did not sent printer-is-accepting-jobs, {printerState}",
                                 ippPrinterAttributes.PrinterState);

            // not likely that it would matter since datamax does that and RP130 does not, give it a try anyway
            return true;
        }

        /// <summary>
        /// Every request built here is a POST with the IPP content type. Timeout covers getting the
        /// request stream and the response, and ReadWriteTimeout covers stream reads and writes,
        /// both converted from the options to milliseconds.
        /// </summary>
        protected virtual WebRequest CreateWebRequest(string printerUri)
        {
            var printWebRequest = (HttpWebRequest)WebRequest.Create(printerUri);
            printWebRequest.Method = "POST";
            printWebRequest.ContentType = "application/ipp";
            // Chunked transfer lets the body be sent while PrintBuffer is still streaming, without
            // knowing its length in advance.
            printWebRequest.SendChunked = true;
            printWebRequest.Timeout = (int)deliveryOptionsMonitor.CurrentValue.IppPrinterConnectionTimeout.TotalMilliseconds;
            printWebRequest.ReadWriteTimeout = (int)deliveryOptionsMonitor.CurrentValue.IppReadWriteTimeout.TotalMilliseconds;
            printWebRequest.AllowReadStreamBuffering = true;

            return printWebRequest;
        }

        /// <summary>
        /// ThereIsStillHope keeps IsPrinterReady polling, NoWay stands for a stopped printer, and
        /// GiveMeSomeJobs for one accepting jobs.
        /// </summary>
        private enum PrinterJobReceptionMood
        {
            ThereIsStillHope,
            NoWay,
            GiveMeSomeJobs
        }
    }
}
