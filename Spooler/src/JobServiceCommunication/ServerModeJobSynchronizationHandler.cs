/*
 * In server mode offline synchronization does nothing and completes at once.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.JobServiceCommunication
{
    internal class ServerModeJobSynchronizationHandler : IJobSynchronizationHandler
    {
        public Task SynchronizeOfflineJobs(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
