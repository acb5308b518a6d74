/*
 * Extends IOptionsMonitor with OnActualChange, which registers a listener and returns a disposable
 * handle or null.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Spooler.Options;

public interface IOptionsModifiedMonitor<out T> : IOptionsMonitor<T> where T : class, new()
{
    IDisposable? OnActualChange(Action<T> listener);
}
