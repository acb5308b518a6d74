using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Pipeline.Context;

namespace Pipeline.Steps
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PipelineStepState
    {
        NotStarted,
        Successful,
        InProgress,
        InvalidContext,
        Canceled,
        Failed
    }

    /// <summary>
    /// A step runs only through ExecuteInternal, which owns the state changes; Execute and Validate
    /// only report results.
    /// </summary>
    public abstract class PipelineStep
    {
        protected readonly ILogger logger;

        protected PipelineStep(ILogger logger)
        {
            this.logger = logger;
            
            // Defaults to the runtime type name, so log and error messages name a step even when
            // no name was given.
            Name = GetType().Name;
        }

        /// <summary>
        /// Whether this step can be executed (e.g. whether context contains all required values). Pipeline is aborted when Validate() returns false and CancelPipelineOnError is set.
        /// </summary>
        /// <returns>Indicating whether this step can be executed.</returns>
        protected abstract bool Validate(IPipelineContext context);

        /// <summary>
        /// How to execute the task
        /// </summary>
        /// <returns>Indicating whether this step finished successfully.</returns>
        protected abstract Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken);
        
        public string Name { get; set; }

        /// <summary>
        /// Indicates whether to cancel the entire pipeline when this step fails.
        /// </summary>
        public virtual bool CancelPipelineOnError { get; protected set; }

        /// <summary>
        /// Current execution state of this step.
        /// </summary>
        public virtual PipelineStepState State { get; protected set; }
        
        /// <summary>
        /// Indication whether this step should be canceled when cancellation is requested.
        /// </summary>
        protected virtual bool CancelWhenRequested => false;

        /// <summary>
        /// The callback marks the step canceled if cancellation arrives before it finishes, so a
        /// step later in a serial group that was never started also ends as Canceled. An
        /// already-canceled token runs the callback at once, hence the check that follows.
        /// </summary>
        internal async Task ExecuteInternal(IPipelineContext context, CancellationToken cancellationToken)
        {
            // If cancellation is requested, just cancel
            cancellationToken.Register(() =>
            {
                if (State != PipelineStepState.Successful && State != PipelineStepState.Failed)
                {
                    State = PipelineStepState.Canceled;
                }
            });
            if (State == PipelineStepState.Canceled)
            {
                return;
            }
            
            try
            {
                // Validate preconditions
                if (!Validate(context))
                {
                    // Without CancelPipelineOnError the step just records the invalid context and
                    // the run goes on.
                    State = PipelineStepState.InvalidContext;
                    
                    CancelAndThrowOnError(context, new PipelineFailedException($"Pipeline step {Name} failed because of invalid context"));
                    return;
                }

                State = PipelineStepState.InProgress;
                logger.LogTrace("Executing step {Name}", Name);

                // Execute step
                var isSuccessful = await Execute(context, cancellationToken).ConfigureAwait(false);

                // State is set before the cancellation check so a step that finished but is not
                // cancel-aware keeps its real result.
                State = isSuccessful ? PipelineStepState.Successful : PipelineStepState.Failed;
                
                // Only groups opt in here, so a group whose children were interrupted reports
                // Canceled rather than Successful.
                if (CancelWhenRequested && cancellationToken.IsCancellationRequested)
                {
                    State = PipelineStepState.Canceled;
                    return;
                }

                // Check result state
                if (!isSuccessful)
                {
                    // Error happened in pipeline, cancel the others
                    CancelAndThrowOnError(context, new PipelineFailedException($"Pipeline step {Name} failed."));
                }
            }
            catch (TaskCanceledException)
            {
                State = PipelineStepState.Canceled;
            }
            catch (PipelineFailedException)
            {
                throw;
            }
            catch (Exception e)
            {
                State = PipelineStepState.Failed;

                CancelAndThrowOnError(context, new PipelineFailedException($"Pipeline step {Name} unexpectedly failed", e));
            }
        }

        /// <summary>
        /// Clean-up jobs that need to be executed after the pipeline, regardless of whether it failed or not.
        /// </summary>
        public virtual Task<bool> PostExecute(IPipelineContext context, PipelineState pipelineState, CancellationToken cancellationToken) => Task.FromResult(true);

        /// <summary>
        /// Cleanup errors are swallowed and turned into false so one step's cleanup never stops the
        /// others.
        /// </summary>
        internal async Task<bool> PostExecuteInternal(IPipelineContext context, PipelineState pipelineState, CancellationToken cancellationToken)
        {
            try
            {
                return await PostExecute(context, pipelineState, cancellationToken);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Cancels the shared source before throwing so parallel siblings stop too.
        /// </summary>
        private void CancelAndThrowOnError(IPipelineContext context, PipelineFailedException exception)
        {
            if (!CancelPipelineOnError)
            {
                return;
            }
            
            context.PipelineCancellation.Cancel();
            throw exception;
        }
    }
}
