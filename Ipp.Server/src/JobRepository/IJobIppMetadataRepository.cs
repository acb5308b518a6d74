/*
 * Stores IPP job records: it creates and saves jobs, looks them up by id, URI or owner, and
 * updates a job's state with a reason.
 */
using Ipp.Core.Jobs;
using Ipp.Core.Jobs.Enums;

namespace Ipp.Server.JobRepository
{
    public interface IJobIppMetadataRepository
    {
        Job Create();
        void Save(Job job);
        IEnumerable<Job> GetJobs(string username);
        Job? GetJob(int jobId);
        Job? GetJob(string jobUri);
        IEnumerable<Job> GetJobs(string whichJobs, string printerUri, string username);
        Job? GetLastCompletedJob(string username);
        Job? GetLastNotCompletedJob(string username);

        void UpdateJobState(int jobId, JobState state, string jobStateReason);
    }
}
