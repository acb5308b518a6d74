/*
 * Creates a scheduled executor that wraps the given Action.
 */
using System;

namespace Spooler.JobServiceCommunication.StatusReporting
{
    public interface IScheduledActionExecutorFactory
    {
        IScheduledActionExecutor Create(Action action);
    }
}
