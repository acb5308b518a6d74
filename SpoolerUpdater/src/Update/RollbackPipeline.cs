/*
 * Defines the rollback pipeline: stop the spooler and client in parallel, update the registry
 * version and then the symlink, and start both again in parallel. The executor gives it a new
 * context whose NextVersionPath is the version the failed update started from.
 */
using System;
using Pipeline;
using Pipeline.Groups;
using SpoolerUpdater.Update.Steps;

namespace SpoolerUpdater.Update;

internal class RollbackPipeline : Pipeline.Pipeline
{
    public RollbackPipeline(IPipelineStepFactory pipelineStepFactory)
        : base(Guid.NewGuid(), Create(pipelineStepFactory))
    {
    }

    private static SerialPipelineStepGroup Create(IPipelineStepFactory stepFactory) =>
        stepFactory.Create<SerialPipelineStepGroup>(
            stepFactory.Create<ParallelPipelineStepGroup>(
                stepFactory.Create<StopSpoolerStep>(),
                stepFactory.Create<StopClientStep>()),
            stepFactory.Create<UpdateRegistryVersionStep>(),
            stepFactory.Create<UpdateSymlinkStep>(),
            stepFactory.Create<ParallelPipelineStepGroup>(
                stepFactory.Create<StartClientStep>(),
                stepFactory.Create<StartSpoolerStep>()));
}
