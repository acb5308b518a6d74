/*
 * Holds a single callback that returns a bool and passes each Notify call on to it. Notify returns
 * false if no callback has been registered, and a new registration replaces the old one.
 */
using System;

namespace Spooler.Configuration
{
    public class ConfigurationLoadFailedNotifier : IConfigurationLoadFailedNotifier
    {
        private Func<bool> Callback { get; set; }

        public void RegisterCallbackForNotifications(Func<bool> callback)
        {
            Callback = callback ?? throw new ArgumentNullException(nameof(callback));
        }

        public bool Notify()
        {
            return Callback?.Invoke() ?? false;
        }
    }
}
