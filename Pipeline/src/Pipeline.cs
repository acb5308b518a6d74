/*
 * Wraps a root step with an identifier, runs it under a linked cancellation source stored in the
 * context, and then always runs cleanup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Pipeline.Context;
using Pipeline.Steps;

namespace Pipeline
{
    public class Pipeline
    {
        public Pipeline(Guid identifier, PipelineStep pipeline) {
            Identifier = identifier;
            Step = pipeline;
        }
        
        /// <summary>
        /// Private, but included in JSON so the step tree and its states are serialized.
        /// </summary>
        [JsonProperty]
        private PipelineStep Step { get; }

        [JsonIgnore]
        private CancellationTokenSource CancellationSource { get; set; }
        
        public Guid Identifier { get; }

        public virtual PipelineState State => Step.GetPipelineState();

        public virtual async Task Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            // Linking means both the caller's token and a failing step, via
            // context.PipelineCancellation, cancel the steps, while a step failure never cancels
            // the caller's token.
            CancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            
            context.Identifier = Identifier;
            context.PipelineCancellation = CancellationSource;
            try
            {
                await Step.ExecuteInternal(context, CancellationSource.Token);
            }
            finally
            {
                // Runs in finally so cleanup happens after failure too. It gets the state at that
                // moment and the caller's token, not the linked one, so a step error does not
                // cancel cleanup.
                await Step.PostExecuteInternal(context, State, cancellationToken);
            }
        }
    }
}
