/*
 * Classifies IPP job states: Aborted, Canceled and Completed count as final, and ToResultCode maps
 * states to delivery outcomes.
 */
namespace Spooler.JobDelivery.Ipp.Extensions;

using Domain;
using global::Ipp.Core.Jobs.Enums;

public static class JobStateExtensions
{
    private static readonly HashSet<JobState> finalStates = new()
    {
        JobState.Aborted,
        JobState.Canceled,
        JobState.Completed
    };

    public static bool IsFinal(this JobState jobState)
    {
        return finalStates.Contains(jobState);
    }

    public static ResultCode ToResultCode(this JobState jobState)
    {
        // Only Aborted and Canceled map to failures; Completed and any non-final state map to
        // Success.
        return jobState switch {
            JobState.Aborted => ResultCode.UnknownError,
            JobState.Canceled => ResultCode.CancelledByUser,
            _ => ResultCode.Success
        };
    }
}
