/*
 * Overall pipeline states, plus a check that treats both completion variants as success.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Pipeline
{
    /// <summary>
    /// Serialized as the member names instead of numbers.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PipelineState
    {
        NotStarted,
        Executing,
        CompletedWithSkippedSteps,
        CompletedSuccessfully,
        Canceled,
        Failed
    }

    public static class PipelineStateExtensions
    {
        public static bool IsSuccessful(this PipelineState state) =>
            state is PipelineState.CompletedSuccessfully or PipelineState.CompletedWithSkippedSteps;
    }
}
