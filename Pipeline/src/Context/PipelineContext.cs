/*
 * Default context. The item dictionary is created once and never replaced, so steps can share it
 * safely.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Newtonsoft.Json;

namespace Pipeline.Context
{
    public sealed class PipelineContext : IPipelineContext
    {
        public PipelineContext()
        {
            Items = new ConcurrentDictionary<object, object>();
        }
        
        public Guid Identifier { get; set; }
        public ConcurrentDictionary<object, object> Items { get; }
        
        /// <summary>
        /// Kept out of JSON because it is runtime-only state, assigned by Pipeline.Execute.
        /// </summary>
        [JsonIgnore]
        public CancellationTokenSource PipelineCancellation { get; set; }
    }
}
