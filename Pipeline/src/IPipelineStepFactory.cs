/*
 * Creates steps by type. One overload also sets a display name, and one gives a group its child
 * steps.
 */
using Pipeline.Groups;
using Pipeline.Steps;

namespace Pipeline
{
    public interface IPipelineStepFactory
    {
        TStep Create<TStep>() where TStep : PipelineStep;
        TStep Create<TStep>(string stepName) where TStep : PipelineStep;
        TStep Create<TStep>(params PipelineStep[] steps) where TStep : PipelineStepGroup;
    }
}
