/*
 * Finds Windows print queues by search pattern or by name; GetDisplayName may return null.
 */
using System.Collections.Generic;

namespace Spooler.Queues.Management.Windows
{
    public interface IWindowsQueuesFinder
    {
        IEnumerable<PrintQueueDescriptor> LoadWindowsQueues(string searchPattern);

        bool QueueExists(string queueName);

        string? GetDisplayName(string queueName);
    }
}
