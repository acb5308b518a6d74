/*
 * Holds a single callback that receives a configuration JObject and hands it the object given to
 * each Notify call. With nothing registered, Notify does nothing, and registering again replaces
 * the callback.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Spooler.Configuration
{
    public class ConfigurationUpdateNotifier : IConfigurationUpdateNotifier
    {
        private Action<JObject> Callback { get; set; }

        public void RegisterCallbackForNotifications(Action<JObject> callback)
        {
            Callback = callback ?? throw new ArgumentNullException(nameof(callback));
        }

        public void Notify(JObject configuration)
        {
            Callback?.Invoke(configuration);
        }
    }
}
