/*
 * Registers callbacks that receive a configuration as a JSON object when Notify passes one.
 */
using Newtonsoft.Json.Linq;

namespace Spooler.Configuration
{
    public interface IConfigurationUpdateNotifier
    {
        void RegisterCallbackForNotifications(Action<JObject> callback);
        void Notify(JObject configuration);
    }
}
