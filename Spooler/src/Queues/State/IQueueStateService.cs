/*
 * Declares per-user queue state changes, each taking an access token alongside the username and
 * queue name. GetQueues returns a nullable sequence, so null is distinct from an empty list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Spooler.Queues.Management;

namespace Spooler.Queues.State
{
    public interface IQueueStateService
    {
        public Task<bool> AddQueue(string username, string queueName, string accessToken, CancellationToken cancellationToken);
        
        public Task<bool> DeleteQueue(string username, string queueName, string accessToken, CancellationToken cancellationToken);

        public Task<IEnumerable<PrintQueueDescriptor>?> GetQueues(string username, string accessToken, CancellationToken cancellationToken);
    }
}
