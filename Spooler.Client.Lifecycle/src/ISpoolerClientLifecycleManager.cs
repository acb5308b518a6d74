namespace Spooler.Client.Lifecycle
{
    /// <summary>
    /// Both methods return true only when every per-user operation succeeded. With no signed-in
    /// users they return true.
    /// </summary>
    public interface ISpoolerClientLifecycleManager
    {
        bool StartClients(string? versionPath = default);

        bool StopClients();
    }
}
