/*
 * Bounded in-memory queue linking job receivers to the pipeline executor. Add enqueues a job
 * together with a new one-slot response channel and returns that channel, through which the
 * executor later delivers the finished pipeline. Dequeue hands the next pair to the executor.
 */
using System.Threading.Channels;
using Microsoft.Extensions.Options;
using Pipeline;
using WelsaRio.Api.Spooler.Models;
using Spooler.Options;

namespace Spooler.JobReception.ReceivingPipelineQueue;

public class JobReceptionQueue : IJobReceptionQueue
{
    private readonly Channel<(JobReceptionMetadata JobReceptionMetadata, Channel<Pipeline.Pipeline> Channel)> queue;

    public JobReceptionQueue(IOptions<JobReceivingOptions> jobReceivingOptions)
    {
        // JobProcessingConcurrency sets how many jobs may wait in the queue. When it is full, Add
        // waits for space instead of dropping the job.
        var options = new BoundedChannelOptions(jobReceivingOptions.Value.JobProcessingConcurrency)
        {
            FullMode = BoundedChannelFullMode.Wait
        };
        queue = Channel.CreateBounded<(JobReceptionMetadata, Channel<Pipeline.Pipeline>)>(options);
    }

    public async ValueTask<Channel<Pipeline.Pipeline>> Add(
        JobReceptionMetadata workItem,
        CancellationToken cancellationToken)
    {
        // A capacity of 1 is enough because the executor writes one pipeline per job.
        var responseChannel = Channel.CreateBounded<Pipeline.Pipeline>(new BoundedChannelOptions(1));
        await queue.Writer.WriteAsync((workItem, responseChannel), cancellationToken);
        return responseChannel;
    }

    public async ValueTask<(JobReceptionMetadata, Channel<Pipeline.Pipeline>)> Dequeue(
        CancellationToken cancellationToken)
    {
        return await queue.Reader.ReadAsync(cancellationToken);
    }
}

internal class PipelineExecutionResult
{
    public Pipeline.Pipeline Pipeline { get; set; }
    public ShowUndeliveredJobNotificationCommandErrorCode? ErrorCode { get; set; }
}
