/*
 * Prints a job for a request asynchronously and returns a record of the print attempt.
 */
using Spooler.Domain;

namespace Spooler.JobDelivery.Core
{
    public interface IJobDeliverer
    {
        Task<PrintAttempt> Print(PrintRequest request, Job job);
    }
}
