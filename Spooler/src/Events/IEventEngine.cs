/*
 * Emits a named event with a variable passed by reference, so handlers may change its value.
 */
namespace Spooler.Events
{
    public interface IEventEngine
    {
        void EmitEvent<T>(string eventName, ref T variable);
    }
}
