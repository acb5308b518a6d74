/*
 * Declares one cancellable report call whose bool result signals the outcome.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.JobServiceCommunication.StatusReporting
{
    public interface IStatusReporter
    {
        Task<bool> Report(CancellationToken cancellationToken);
    }
}
