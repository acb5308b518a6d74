using System.Collections.Generic;

namespace Spooler.Client.Lifecycle.Windows
{
    public interface IWindowsProcessLauncher
    {
        bool TryLaunchProcessInInteractiveSession(IUserSession session, string executablePath);

        IEnumerable<IUserSession> GetInteractiveSessions();

        IEnumerable<int> GetRunningProcessIdsInSession(IUserSession session, string processName);

        bool StopProcess(int processId);
    }
}
