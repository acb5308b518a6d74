/*
 * Lets callers register callbacks for configuration load notifications, which Notify raises.
 */
namespace Spooler.Configuration
{
    public interface IConfigurationLoadNotifier
    {
        void RegisterCallbackForNotifications(Action callback);
        void Notify();
    }
}
