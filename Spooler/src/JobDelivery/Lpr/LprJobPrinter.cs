/*
 * Sends a print job to a printer over LPR, with one sender created per job through
 * LprSenderFactory. Initialize has to run first: it picks the printer's encoding, falling back to
 * UTF-8 when none is set, then creates and opens the sender. PrintBuffer then pushes each buffer
 * through that sender and counts the bytes, and Finish finalizes the sender. Failures in
 * Initialize and Finish are logged and returned as error result codes. Exceptions from the sender
 * during PrintBuffer propagate to the caller.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LprSender;
using Microsoft.Extensions.Logging;
using Spooler.Domain;
using Spooler.JobDelivery.Core;
using Spooler.JobModification;
using Spooler.Options;
using TorleTec.Logging.Keywords;

namespace Spooler.JobDelivery.Lpr;

public class LprJobPrinter : IJobPrinter
{
    private readonly IOptionsModifiedMonitor<JobDeliveryOptions> deliveryOptionsMonitor;
    private readonly ILogger<LprJobPrinter> logger;
    private readonly LprSenderFactory lprFactory;
    /// <summary>
    /// Running total of bytes that PrintBuffer passed to the sender; it is only used in Finish's
    /// log messages.
    /// </summary>
    private long jobBytesSent;
    /// <summary>
    /// Captured in Initialize so that Finish can name the job in its error log.
    /// </summary>
    private Guid jobGuid;

    /// <summary>
    /// Only Initialize assigns this, and PrintBuffer and Finish use it without a check, so both
    /// depend on Initialize having created the sender.
    /// </summary>
    private ILprBufferSender lprSender;

    public LprJobPrinter(IOptionsModifiedMonitor<JobDeliveryOptions> deliveryOptionsMonitor, ILogger<LprJobPrinter> logger, LprSenderFactory lprFactory)
    {
        this.deliveryOptionsMonitor = deliveryOptionsMonitor;
        this.logger = logger;
        this.lprFactory = lprFactory;
    }

    private JobDeliveryOptions JobDeliveryOptions => deliveryOptionsMonitor.CurrentValue;

    public async Task<PrinterActionResult> Initialize(PrintRequest printRequest, ModificationByPrinter modification)
    {
        jobGuid = printRequest.PrintJob.JobGuid;
        var printerEncoding = printRequest.Printer.JobEncoding;

        if (printerEncoding == null)
        {
            logger.LogWarning(@"Printing job {JobGuid} with default UTF-8 encoding because original encoding is null.", jobGuid);
            printerEncoding = Encoding.UTF8;
        }

        try
        {
            // The triple braces in this interpolated string produce named placeholders from the
            // ApplicationLogKeywords constants, and the three arguments fill them in order. Host,
            // encoding and timeouts are interpolated directly into the text.
            logger.LogInformation($@"Sending job {{{ApplicationLogKeywords.JobGuid}}}, title: {{{ApplicationLogKeywords.JobTitle}}}, printer endpoint: {printRequest.Printer.HostName}, user: {{{ApplicationLogKeywords.Username}}}, encoding: {printerEncoding.WebName}, connection timeout: {JobDeliveryOptions.LprPrinterConnectionTimeout}, connection linger timeout: {JobDeliveryOptions.LprPrinterConnectionLingerTimeout}",
                jobGuid,
                printRequest.PrintJob.JobTitle,
                printRequest.User.UserName);
            lprSender = lprFactory.Create(printRequest.Printer.HostName, printRequest.Printer.Port, printRequest.PrintJob.JobTitle, printRequest.PrintJob.JobGuid, printerEncoding);
            // This call cannot be cancelled, and any exception it throws lands in the catch below
            // along with failures from the factory.
            await lprSender.Initialize(printRequest.User.UserName, printRequest.Printer.PrintQueue, printRequest.PrintJob.JobTitle, printRequest.PrintJob.JobTitle, CancellationToken.None, 0L);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Cannot establish LPR sender for printer endpoint " + printRequest.Printer.HostName);
            return new PrinterActionResult(ResultCode.ErrorSendingPrintJob);
        }

        return new PrinterActionResult(ResultCode.Success);
    }

    public void PrintBuffer(byte[] buffer)
    {
        // Blocks on the async send because this method is void. The byte count grows only after
        // the send returns without throwing.
        lprSender.SendBuffer(buffer).GetAwaiter().GetResult();
        jobBytesSent += buffer.Length;
    }

    public async Task<PrinterActionResult> Finish()
    {
        logger.LogDebug($@"Finishing LPR print connection. {jobBytesSent} bytes of job sent. {{{ApplicationLogKeywords.LogId}}}", ApplicationLogId.LprFinalized);

        try
        {
            await lprSender.Finalize(false);
        }
        catch (Exception e)
        {
            // The logged byte count shows how much of the job reached the sender before closing
            // failed.
            logger.LogError(e, $@"Could not close LPR connection when printing job {{{ApplicationLogKeywords.JobGuid}}}. {jobBytesSent} bytes of job sent.", jobGuid);
            return new PrinterActionResult(ResultCode.ErrorClosingPrintingConnection);
        }

        return new PrinterActionResult(ResultCode.Success);
    }

    public void Dispose()
    {
    }
}
