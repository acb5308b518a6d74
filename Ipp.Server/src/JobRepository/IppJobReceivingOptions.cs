/*
 * Holds the two retention periods the job repository uses to prune jobs. By default finished jobs
 * are removed after five minutes and any job after one day, and both can be changed through the
 * setters.
 */
namespace Ipp.Server.JobRepository
{
    using System;

    public record IppJobReceivingOptions
    {
        private TimeSpan _removeFinishedIppJobAfter;
        private TimeSpan _removeAnyIppJobAfter;

        public TimeSpan RemoveFinishedIppJobAfter
        {
            get => _removeFinishedIppJobAfter;
            set => _removeFinishedIppJobAfter = value;
        }

        public TimeSpan RemoveAnyIppJobAfter
        {
            get => _removeAnyIppJobAfter;
            set => _removeAnyIppJobAfter = value;
        }
        public IppJobReceivingOptions()
        {
            _removeFinishedIppJobAfter = TimeSpan.FromMinutes(5);
            _removeAnyIppJobAfter = TimeSpan.FromDays(1);
        }

    }
}
