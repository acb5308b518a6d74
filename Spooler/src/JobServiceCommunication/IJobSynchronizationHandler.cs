/*
 * Declares a single asynchronous, cancellable call that synchronizes offline jobs.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.JobServiceCommunication
{
    public interface IJobSynchronizationHandler
    {
        public Task SynchronizeOfflineJobs(CancellationToken cancellationToken);

    }
}
