/*
 * Keeps job metadata in an in-memory list, hands out sequential ids and applies the retention
 * settings. Create assigns an id and prunes expired jobs but does not store the job. Save then
 * inserts or replaces the job at the end of the list, and the last-job lookups depend on that
 * order. Writers take a shared lock, while the query methods read the list directly and several
 * return deferred queries that are evaluated on enumeration.
 */
namespace Ipp.Server.JobRepository
{
    using Microsoft.Extensions.Options;
    using System.Collections.Generic;
    using Ipp.Core.Jobs;
    using Ipp.Server.Printers;
    using Ipp.Core.Jobs.Enums;
    using System.Linq;
    using Ipp.Core.Jobs.Attributes;
    using System;

    internal class MemoryJobIppMetadataRepository : IJobIppMetadataRepository
    {
        public MemoryJobIppMetadataRepository(
            IOptions<Printer> printerOptions, IOptions<IppJobReceivingOptions> ippJobReceivingOptions)
        {
            _printerOptions = printerOptions;
            _ippJobReceivingOptions = ippJobReceivingOptions;
            _jobs = new List<Job>();
        }

        private Printer PrinterOptions => _printerOptions.Value;
        private IppJobReceivingOptions IppJobReceivingOptions => _ippJobReceivingOptions.Value;

        public Job Create()
        {
            var job = new Job();
            // Pruning and id assignment share the lock, so two concurrent creations never receive
            // the same id. The first id handed out is 1.
            lock (_lockObject)
            {
                DeleteOldJobs();
                _jobIdSequence++;
                job.JobId = _jobIdSequence;
            }
            // The creation time is stamped in UTC because the pruning ages below are measured
            // against it.
            job.JobState = JobState.Pending;
            job.JobStateReasons = JobStateReasons.JobIncoming;
            job.JobCreationDateTime = DateTime.UtcNow;
            job.TimeAtCreation = PrinterOptions.PrinterUpTime;
            job.JobImpressions = 1;
            job.JobGuid = Guid.NewGuid();
            return job;
        }

        public void Save(Job job)
        {
            lock (_lockObject)
            {
                // Removing an equal entry first keeps a re-saved job from appearing twice and
                // moves it to the end of the list.
                _jobs.Remove(job);
                _jobs.Add(job);
            }
        }

        public IEnumerable<Job> GetJobs(string whichJobs, string printerUri, string username = null)
        {
            IEnumerable<Job> jobs = null;

            if (String.IsNullOrEmpty(printerUri))
            {
                jobs = _jobs;
            }
            else
            {
                jobs = _jobs.Where(j => j.JobPrinterUri == printerUri);
            }

            // A null or empty printer URI means all printers. For example, whichJobs "my-jobs"
            // with no username yields an empty list. An unrecognised value such as "all" returns
            // every job, narrowed to the user only if a username was given.
            switch (whichJobs)
            {
                case "completed":
                    return jobs.Where(j =>
                                j.JobState == JobState.Completed
                            );
                case "not-completed":
                    return jobs.Where(j =>
                                _notCompletedStates.Contains(j.JobState)
                            );
                case "my-jobs" when String.IsNullOrEmpty(username):
                    return new List<Job>();
                case "my-jobs":
                    return jobs.Where(j => j.JobOriginatingUsername == username);
                default:
                    return String.IsNullOrEmpty(username)
                    ? jobs
                    : jobs.Where(j => j.JobOriginatingUsername == username);
            }
        }

        public Job GetJob(int jobId)
        {
            return _jobs.FirstOrDefault(job => job.JobId == jobId);
        }
        public Job GetJob(string jobUri)
        {
            return _jobs.FirstOrDefault(job => job.JobUri == jobUri);
        }

        public Job GetLastCompletedJob(string username)
        {
            // LastOrDefault picks the most recently saved matching job, because Save appends to
            // the end.
            return _jobs.Where(job => job.JobOriginatingUsername == username)
            .LastOrDefault(x => JobStatesGroups.CompletedStates.Contains(x.JobState));
        }

        public Job GetLastNotCompletedJob(string username)
        {
            return _jobs.Where(job => job.JobOriginatingUsername == username).LastOrDefault(x => JobStatesGroups.NotCompletedStates.Contains(x.JobState));
        }
        public void UpdateJobState(int jobId, JobState state, string jobStateReason)
        {
            lock (_lockObject)
            {
                // An unknown id gives index -1, and nothing changes.
                var index = _jobs.FindIndex(j => j.JobId == jobId);
                if (index >= 0)
                {
                    _jobs.ElementAt(index).JobState = state;
                    _jobs.ElementAt(index).JobStateReasons = jobStateReason;
                }
            }
        }

        /// <summary>
        /// Both ages are counted from creation, not from completion. With the defaults, a completed
        /// job created six minutes ago is removed, while a processing job of the same age stays
        /// until it is a day old. This runs only from Create, so pruning happens when a new job is
        /// made.
        /// </summary>
        private void DeleteOldJobs()
        {
            _jobs.RemoveAll(j => new[] { JobState.Aborted, JobState.Completed, JobState.Canceled }.Contains(j.JobState) &&
                    DateTime.UtcNow - j.JobCreationDateTime > IppJobReceivingOptions.RemoveFinishedIppJobAfter);

            _jobs.RemoveAll(j => DateTime.UtcNow - j.JobCreationDateTime > IppJobReceivingOptions.RemoveAnyIppJobAfter);
        }

        public IEnumerable<Job> GetJobs(string username) => _jobs.Where(j => j.JobOriginatingUsername == username);

        public IEnumerable<Job> GetJobs(string username, string printerUri)
        {
            return _jobs.Where(j => j.JobOriginatingUsername == username && j.JobPrinterUri == printerUri);
        }

        private readonly IOptions<Printer> _printerOptions;
        private readonly IOptions<IppJobReceivingOptions> _ippJobReceivingOptions;
        private readonly List<Job> _jobs;
        private int _jobIdSequence;
        private readonly object _lockObject = new object();
        private readonly IEnumerable<JobState> _notCompletedStates = new List<JobState>()
        {
            JobState.Pending,
            JobState.Processing,
            JobState.Held,
            JobState.Stopped
        };
    }
}
