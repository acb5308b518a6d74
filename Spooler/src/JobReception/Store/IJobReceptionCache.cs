/*
 * Declares a cache for received job bytes, keyed by job Guid. SaveJobData takes a stream and
 * returns a long. GetJobHeader hands back an IMemoryOwner that the caller owns and must dispose.
 * Per-job file paths and a data stream can also be looked up, and ClearJob reports its outcome as
 * a bool.
 */
using System;
using System.Buffers;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.JobReception.Store
{
    public interface IJobReceptionCache
    {
        Task<bool> IsAvailable(CancellationToken cancellationToken);

        Task<long> SaveJobData(Guid jobGuid, Stream jobData, CancellationToken cancellationToken = default);

        Task<IMemoryOwner<byte>> GetJobHeader(Guid jobGuid, long numberOfBytesToRead, CancellationToken cancellationToken);

        string GetJobDataPath(Guid jobGuid);

        string GetJobImageDataPath(Guid jobGuid);

        Task<Stream> GetJobData(Guid jobGuid, CancellationToken cancellationToken);

        Task<bool> ClearJob(Guid jobGuid, CancellationToken cancellationToken);
    }
}
