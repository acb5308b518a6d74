/*
 * Holds a single parameterless callback and invokes it on Notify, doing nothing if none is
 * registered. Each registration replaces the previous one, and a null callback is rejected.
 */
using System;

namespace Spooler.Configuration
{
    public class ConfigurationLoadNotifier : IConfigurationLoadNotifier
    {
        private Action Callback { get; set; }

        public void RegisterCallbackForNotifications(Action callback)
        {
            Callback = callback ?? throw new ArgumentNullException(nameof(callback));
        }

        public void Notify()
        {
            Callback?.Invoke();
        }
    }
}
