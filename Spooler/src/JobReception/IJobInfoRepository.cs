/*
 * Stores and retrieves job information keyed by an integer job id.
 */
using Spooler.Domain;

namespace Spooler.JobReception
{
    public interface IJobInfoRepository
    {
        void Store(int jobId, JobInfo jobInfo);
        JobInfo Retrieve(int jobId);
    }
}
