/*
 * Group that starts all child steps at once against the same context and token, and also runs
 * their post-execution hooks concurrently.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;

namespace Pipeline.Groups
{
    public sealed class ParallelPipelineStepGroup : PipelineStepGroup
    {
        public ParallelPipelineStepGroup(ILogger<ParallelPipelineStepGroup> logger) : base(logger)
        {
            
        }

        protected override bool Validate(IPipelineContext context) => true;

        protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            // WhenAll waits for every child before rethrowing, so one child's
            // PipelineFailedException surfaces only after its siblings finish. A child that fails
            // without cancelling the pipeline leaves the group still returning true.
            await Task.WhenAll(this.Steps.Select(step => step.ExecuteInternal(context, cancellationToken)))
                .ConfigureAwait(false);

            return true;
        }

        public override async Task<bool> PostExecute(IPipelineContext context, PipelineState pipelineState, CancellationToken cancellationToken)
        {
            // PostExecuteInternal turns exceptions into false, so this is true only if every
            // child's cleanup returned true.
            return (await Task.WhenAll(this.Steps.Select(step => step.PostExecuteInternal(context, pipelineState, cancellationToken))))
                .All(r => r);
        }
    }
}
