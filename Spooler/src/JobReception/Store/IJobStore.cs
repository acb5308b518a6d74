/*
 * Declares persistent storage for jobs keyed by Guid, split into three parts: job info, job data
 * and a preview. Each part has its own save, get and delete calls, and a separate Delete covers
 * the job as a whole. Saves and deletes report success as a bool. Gets return nullable values that
 * callers must check, and every call accepts a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Spooler.Domain;

namespace Spooler.JobReception.Store
{
    public interface IJobStore
    {
        Task<bool> JobInfoExists(Guid jobGuid, CancellationToken cancellationToken);
        
        Task<bool> JobDataExists(Guid jobGuid, CancellationToken cancellationToken);

        Task<bool> SaveJobInfo(JobInfo jobInfo, CancellationToken cancellationToken);

        Task<JobInfo?> GetJobInfo(Guid jobGuid, CancellationToken cancellationToken);

        Task<IEnumerable<Guid>> GetAllJobIds(CancellationToken cancellationToken);

        Task<IEnumerable<Guid>> GetFilteredJobIds(IEnumerable<Guid> requestedJobIds, CancellationToken cancellationToken);

        /// <summary>
        /// Takes the preview as a string path, whereas SaveJobData takes the job data as a Stream.
        /// </summary>
        Task<bool> SaveJobPreview(Guid jobGuid, string jobPreviewPath, CancellationToken cancellationToken);

        Task<bool> SaveJobData(Guid jobGuid, Stream jobData, CancellationToken cancellationToken);

        Task<Stream?> GetJobPreview(Guid jobGuid, CancellationToken cancellationToken);

        Task<Stream?> GetJobData(Guid jobGuid, CancellationToken cancellationToken);

        Task<bool> Delete(Guid jobGuid, CancellationToken cancellationToken);

        Task<bool> DeleteJobPreview(Guid jobGuid, CancellationToken cancellationToken);

        Task<bool> DeleteJobInfo(Guid jobGuid, CancellationToken cancellationToken);

        Task<bool> DeleteJobData(Guid jobGuid, CancellationToken cancellationToken);

        Task<bool> IsAvailable(CancellationToken cancellationToken);
    }
}
