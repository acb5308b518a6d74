/*
 * Group that runs its children one after another and then runs their cleanup in the same order.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;

namespace Pipeline.Groups
{
    public sealed class SerialPipelineStepGroup : PipelineStepGroup
    {
        public SerialPipelineStepGroup(ILogger<SerialPipelineStepGroup> logger) : base(logger)
        {
            
        }

        protected override bool Validate(IPipelineContext context) => true;

        protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            foreach (var step in this.Steps)
            {
                // Awaiting each child lets later steps read items written by earlier ones. A
                // thrown PipelineFailedException skips the rest, and after cancellation each
                // remaining child marks itself Canceled and returns at once.
                await step.ExecuteInternal(context, cancellationToken).ConfigureAwait(false);
            }

            return true;
        }

        public override async Task<bool> PostExecute(IPipelineContext context, PipelineState pipelineState, CancellationToken cancellationToken)
        {
            var result = true;
            foreach (var step in this.Steps)
            {
                // `&=` does not short-circuit, so every child's cleanup runs even after one has
                // returned false.
                result &= await step.PostExecuteInternal(context, pipelineState, cancellationToken).ConfigureAwait(false);
            }

            return result;
        }
    }
}
