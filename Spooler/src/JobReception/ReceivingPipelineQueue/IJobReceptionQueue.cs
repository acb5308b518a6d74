/*
 * Queues job reception metadata. Adding an item returns a channel of pipelines for it, and
 * dequeuing yields the metadata together with its pipeline channel, both with cancellation.
 */
using Pipeline;
using System.Threading.Channels;

namespace Spooler.JobReception.ReceivingPipelineQueue
{
    public interface IJobReceptionQueue
    {
        ValueTask<Channel<global::Pipeline.Pipeline>> Add(JobReceptionMetadata workItem, CancellationToken cancellationToken);
        ValueTask<(JobReceptionMetadata, Channel<global::Pipeline.Pipeline>)> Dequeue(CancellationToken cancellationToken);
    }
}
