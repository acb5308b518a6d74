/*
 * Creates steps through dependency injection, so each step type must be registered with the
 * service provider.
 */
using System;
using Pipeline.Groups;
using Pipeline.Steps;

namespace Pipeline;

public class PipelineStepFactory : IPipelineStepFactory
{
    private readonly IServiceProvider serviceProvider;

    public PipelineStepFactory(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    public TStep Create<TStep>() where TStep : PipelineStep
    {
        // The returned instance's lifetime depends on how the type was registered.
        return (TStep)serviceProvider.GetService(typeof(TStep));
    }

    public TStep Create<TStep>(string stepName) where TStep : PipelineStep
    {
        var step = Create<TStep>();
        step.Name = stepName;
        return step;
    }

    public TStep Create<TStep>(params PipelineStep[] steps) where TStep : PipelineStepGroup
    {
        var step = Create<TStep>();
        // The caller's array is stored as is; later changes to it change the group's children.
        step.Steps = steps;
        return step;
    }
}
