/*
 * Sends a print job over a plain TCP socket and registers that printer in DI. Initialize opens the
 * IPv4 socket, with optional linger, wraps it in a NetworkStream with a write timeout and keeps
 * the printer's encoding. PrintBuffer writes and flushes each buffer. Finish closes the sending
 * half, briefly reads and logs any reply from the printer, then disposes the socket and stream. A
 * failed connect becomes an error result, but errors during Finish are only logged and Finish
 * still reports success.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Spooler.Domain;
using Spooler.JobDelivery.Core;
using Spooler.JobModification;
using Spooler.Options;

namespace Spooler.JobDelivery.Raw;

public class RawJobPrinter : IJobPrinter
{
    private readonly IOptionsModifiedMonitor<JobDeliveryOptions> deliveryOptionsMonitor;
    private readonly ILogger<RawJobPrinter> logger;
    /// <summary>
    /// Pause after each reply read in TryReadIncomingData, giving the printer time to send more
    /// before the next read.
    /// </summary>
    private readonly TimeSpan printerResponseDelay = TimeSpan.FromMilliseconds(30);
    private long jobBytesSent;
    private Encoding jobEncoding;

    /// <summary>
    /// Both fields are set in Initialize; PrintBuffer and Finish assume a successful Initialize and
    /// use them unchecked.
    /// </summary>
    private Socket printerConnection = null!;
    private NetworkStream printerData = null!;

    public RawJobPrinter(IOptionsModifiedMonitor<JobDeliveryOptions> deliveryOptionsMonitor, ILogger<RawJobPrinter> logger)
    {
        this.deliveryOptionsMonitor = deliveryOptionsMonitor;
        this.logger = logger;
    }

    private JobDeliveryOptions JobDeliveryOptions => deliveryOptionsMonitor.CurrentValue;

    public async Task<PrinterActionResult> Initialize(PrintRequest printRequest, ModificationByPrinter modification)
    {
        logger.LogInformation("Printing job {JobGuid} at uri {PrinterEndpoint}. Sending over Raw.",
            printRequest.PrintJob.JobGuid,
            printRequest.Printer.HostName);

        printerConnection = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        // Linger is set only for a positive value; 0 or less leaves the socket's default close
        // behaviour. With 10, closing the socket may wait up to 10 seconds for unsent data.
        if (JobDeliveryOptions.RawPrinterConnectionLingerTimeout > 0)
        {
            logger.LogDebug("Linger timeout set for Raw printing to {LingerTimeout}s",
                JobDeliveryOptions.RawPrinterConnectionLingerTimeout);
            printerConnection.LingerState =
                new LingerOption(true, JobDeliveryOptions.RawPrinterConnectionLingerTimeout);
        }

        try
        {
            // Only SocketException becomes an error result; any other exception from the connect
            // propagates.
            await printerConnection.ConnectAsync(printRequest.Printer.HostName, printRequest.Printer.Port).ConfigureAwait(false);
        }
        catch (SocketException e)
        {
            logger.LogError(e, "Unable to connect to printer {PrinterEndpoint}.", printRequest.Printer.HostName);
            return new PrinterActionResult(ResultCode.ErrorSendingPrintJob);
        }

        // The timeout is converted to whole milliseconds, so 30 seconds gives 30000. It limits
        // writes only, not the reads in TryReadIncomingData.
        printerData = new NetworkStream(printerConnection) { WriteTimeout = (int)JobDeliveryOptions.RawPrinterConnectionTimeout.TotalMilliseconds };
        jobEncoding = printRequest.Printer.JobEncoding;

        return new PrinterActionResult(ResultCode.Success);
    }

    public void PrintBuffer(byte[] buffer)
    {
        PrintBuffer(buffer, 0, buffer.Length);
    }

    public async Task<PrinterActionResult> Finish()
    {
        logger.LogDebug("Finishing Raw print connection. {JobBytesSent} bytes of job sent.", jobBytesSent);

        try
        {
            // Closing only the send direction tells the printer the job has ended, while the
            // receive side stays open for its reply.
            printerConnection.Shutdown(SocketShutdown.Send);
            await TryReadIncomingData().ConfigureAwait(false);
        }
        catch (SocketException e)
        {
            logger.LogError(e, "Unable to shutdown socket for sending.");
        }
        catch (Exception e)
        {
            logger.LogError(e, "Unable to read data from printer.");
        }
        finally
        {
            // Runs whether or not shutdown or reading failed, so the socket and stream are always
            // disposed here.
            CloseConnection();
        }

        return new PrinterActionResult(ResultCode.Success);
    }

    /// <summary>
    /// Makes at most three reads. Each read gets 100 ms, and the first one that doesn't finish in
    /// time ends the loop, so the whole drain stays under roughly 3 × (100 + 30) ms. A read that
    /// returns 0 bytes still counts as completed and logs an empty string.
    /// </summary>
    private async Task TryReadIncomingData()
    {
        // Attempt to read the data on the socket, abort after 3 successful reads for data if there's none found
        for (int i = 0; i < 3; i++)
        {
            var timeout = Task.Delay(100);
            byte[] readBuffer = new byte[1024];
            var readTask = printerData.ReadAsync(readBuffer, 0, readBuffer.Length);

            if (await Task.WhenAny(timeout, readTask).ConfigureAwait(false) != readTask)
            {
                return;
            }

            int bytesRead = await readTask.ConfigureAwait(false);
            // The reply is decoded with the printer's job encoding and trimmed before logging.
            logger.LogDebug("Data read after print {Data}.", jobEncoding.GetString(readBuffer, 0, bytesRead).Trim());

            await Task.Delay(printerResponseDelay).ConfigureAwait(false);
        }
    }

    private void CloseConnection()
    {
        printerConnection.Dispose();
        printerData.Dispose();
        logger.LogDebug("Closed connection to printer.");
    }

    private void PrintBuffer(byte[] buffer, int offset, int count)
    {
        printerData.Write(buffer, offset, count);
        jobBytesSent += buffer.Length;
        printerData.Flush();
    }
}

/// <summary>
/// Registered as transient so each resolution gets its own socket and counters.
/// </summary>
public static class RawJobPrinterInstaller
{
    public static void InstallRawJobPrinter(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddTransient<RawJobPrinter>();
    }
}
