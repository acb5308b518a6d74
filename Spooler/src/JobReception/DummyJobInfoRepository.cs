/*
 * Holds job info in memory by job id. Retrieving an entry removes it, and storing an id that is
 * already present is ignored.
 */
using Ipp.Server;
using Spooler.Domain;
using System.Collections.Concurrent;

namespace Spooler.JobReception;

public class DummyJobInfoRepository : IJobInfoRepository
{
    private readonly ConcurrentDictionary<int, JobInfo> repository = new();

    public void Store(int jobId, JobInfo jobInfo)
    {
        repository.TryAdd(jobId, jobInfo);
    }

    public JobInfo? Retrieve(int jobId)
    {
        repository.TryRemove(jobId, out var storedObject);
        return storedObject;
    }
}
