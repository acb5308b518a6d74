/*
 * Event engine that ignores every event and leaves the referenced variable unchanged.
 */
namespace Spooler.Events;

public class NoopEventEngine : IEventEngine
{
    public void EmitEvent<T>(string eventName, ref T variable)
    {
    }
}
