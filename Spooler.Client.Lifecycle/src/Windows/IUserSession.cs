using System;

namespace Spooler.Client.Lifecycle.Windows
{
    /// <summary>
    /// Disposing releases ExplorerProcessToken. Whoever holds the session owns that handle.
    /// </summary>
    public interface IUserSession : IDisposable
    {
        IntPtr ExplorerProcessToken { get; set; }

        string Username { get; set; }

        int SessionId { get; set; }
    }
}
