/*
 * Registers bool-returning callbacks for failed configuration loads; Notify also returns a bool.
 */
namespace Spooler.Configuration
{
    public interface IConfigurationLoadFailedNotifier
    {
        void RegisterCallbackForNotifications(Func<bool> callback);
        bool Notify();
    }
}
