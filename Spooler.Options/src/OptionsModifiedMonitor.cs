/*
 * Extends the options monitor with OnActualChange, which notifies a listener only when a reload
 * yields options that differ from the last value it saw, as judged by T's Equals.
 */
using System;
using Microsoft.Extensions.Options;

namespace Spooler.Options
{
    public class OptionsModifiedMonitor<T> : OptionsMonitor<T>, IOptionsModifiedMonitor<T>, IOptionsMonitor<T>
        where T : class, new()
    {
        public OptionsModifiedMonitor(IOptionsFactory<T> factory, System.Collections.Generic.IEnumerable<IOptionsChangeTokenSource<T>> sources, IOptionsMonitorCache<T> cache)
            : base(factory, sources, cache)
        {
        }

        public IDisposable OnActualChange(Action<T> listener)
        {
            // Each listener keeps its own snapshot, taken when it registers.
            T last = CurrentValue;
            return base.OnChange((opts, _) =>
            {
                // Reloads that produce an equal value are dropped, and the snapshot moves forward
                // only after the listener has run.
                if (!CurrentValue.Equals(last))
                {
                    listener(opts);
                    last = opts;
                }
            });
        }
    }
}
