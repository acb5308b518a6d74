/*
 * Monitors an IPP print job by job id on a printer URI, with cancellation, and returns a
 * ResultCode.
 */
using Spooler.Domain;

namespace Spooler.JobDelivery.Ipp.Services
{
    public interface IPrintJobMonitor
    {
        Task<ResultCode> MonitorPrintJobAsync(PrintRequest printRequest, int jobId, string printerUri, CancellationToken cancellationToken);
    }
}
