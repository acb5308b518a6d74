/*
 * Declares starting and stopping of scheduled execution; implementations must also be disposable.
 */
using System;

namespace Spooler.JobServiceCommunication.StatusReporting
{
    public interface IScheduledActionExecutor : IDisposable
    {
        void ScheduleExecution();
        
        void StopScheduledExecution();
    }
}
