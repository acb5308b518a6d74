/*
 * Creates an IJobPrinter for a given print request.
 */
using Spooler.Domain;

namespace Spooler.JobDelivery.Core
{
    public interface IJobPrinterFactory
    {
        IJobPrinter Create(PrintRequest request);
    }
}
