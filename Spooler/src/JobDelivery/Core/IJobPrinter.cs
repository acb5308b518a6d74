/*
 * Printer contract: Initialize takes the request and the printer modification, PrintBuffer takes
 * data chunks, and Finish closes the job. Initialize and Finish each return a PrinterActionResult.
 */
using Spooler.Domain;
using Spooler.JobModification;
using System.Threading.Tasks;

namespace Spooler.JobDelivery.Core
{
    public interface IJobPrinter
    {
        Task<PrinterActionResult> Initialize(PrintRequest request, ModificationByPrinter modificationByPrinter);
        void PrintBuffer(byte[] buffer);
        Task<PrinterActionResult> Finish();
    }
}
