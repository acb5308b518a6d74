/*
 * Manages print queues deployed for a username: deploy one from a descriptor, delete or check one
 * by queue name, or list them all. Every call is asynchronous and cancellable, and the deploy,
 * delete and check calls return a bool.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.Queues.Management
{
    public interface IQueueManager
    {
        public Task<bool> DeployPrintQueue(string username, PrintQueueDescriptor printQueueDescriptor, CancellationToken cancellationToken);
        
        public Task<bool> DeleteDeployedPrintQueue(string username, string queueName, CancellationToken cancellationToken);
        
        public Task<bool> IsPrintQueueDeployed(string username, string queueName, CancellationToken cancellationToken);

        public Task<IEnumerable<PrintQueueDescriptor>> GetDeployedPrintQueues(string username, CancellationToken cancellationToken);
    }
}
