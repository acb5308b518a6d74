/*
 * Turns the states of a step tree into one overall PipelineState.
 */
using System;
using System.Linq;
using Pipeline.Groups;
using Pipeline.Steps;

namespace Pipeline;

internal static class PipelineStepExtensions
{
    public static PipelineState GetPipelineState(this PipelineStep step)
    {
        if (step is PipelineStepGroup group)
        {
            return group.GetPipelineState();
        }

        return step.GetStepState();
    }

    private static PipelineState GetPipelineState(this PipelineStepGroup group)
    {
        // The group's own state counts too, so a group marked Canceled affects the result even
        // when its children succeeded.
        var states = group.Steps.Select(s => s.GetPipelineState())
            .Concat(new[] { group.GetStepState() })
            .ToArray();

        // Checks run in priority order. Example: children CompletedSuccessfully and
        // CompletedWithSkippedSteps with the group itself Successful fail this check but pass the
        // third one, giving CompletedWithSkippedSteps.
        if (states.All(s => s == PipelineState.CompletedSuccessfully))
            return PipelineState.CompletedSuccessfully;
        if (states.All(s => s == PipelineState.NotStarted))
            return PipelineState.NotStarted;
        if (states.All(s => s is PipelineState.CompletedSuccessfully or PipelineState.CompletedWithSkippedSteps))
            return PipelineState.CompletedWithSkippedSteps;
        // A cancellation without any failure still reports Executing while some part is in
        // progress.
        if (states.Any(s => s == PipelineState.Canceled) &&
            states.All(s => s != PipelineState.Failed))
            return states.Any(s => s == PipelineState.Executing) ? PipelineState.Executing : PipelineState.Canceled;

        // Anything else, such as a mix of NotStarted and CompletedSuccessfully, counts as
        // Executing unless something failed.
        return states.Any(s => s == PipelineState.Failed) ? PipelineState.Failed : PipelineState.Executing;
    }

    private static PipelineState GetStepState(this PipelineStep step)
    {
        // An invalid context or a failure counts as Failed only for steps that cancel the
        // pipeline; other steps count as skipped. Unknown enum values throw.
        return step.State switch
        {
            PipelineStepState.NotStarted => PipelineState.NotStarted,
            PipelineStepState.Successful => PipelineState.CompletedSuccessfully,
            PipelineStepState.InProgress => PipelineState.Executing,
            PipelineStepState.InvalidContext => step.CancelPipelineOnError
                ? PipelineState.Failed
                : PipelineState.CompletedWithSkippedSteps,
            PipelineStepState.Canceled => PipelineState.Canceled,
            PipelineStepState.Failed => step.CancelPipelineOnError
                ? PipelineState.Failed
                : PipelineState.CompletedWithSkippedSteps,
            _ => throw new ArgumentOutOfRangeException(nameof(step))
        };
    }
}
