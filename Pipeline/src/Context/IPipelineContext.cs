/*
 * Shared state for one pipeline run: a run identifier, a thread-safe item bag, and the
 * cancellation source that steps trigger on error.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Pipeline.Context
{
    public interface IPipelineContext
    {
        Guid Identifier { get; set; }
        ConcurrentDictionary<object, object> Items { get; }
        CancellationTokenSource PipelineCancellation { get; set; }
    }
}
