/*
 * Defines the update as one serial group. It resolves the version paths and the previous job store
 * path, then stops spooler and client in parallel. Next it migrates configuration, event-engine
 * scripts and the job store in parallel, and resolves the spooler port. It then updates the
 * symlink and then the registry version, starts client and spooler in parallel, and removes old
 * binaries last, after the start group.
 */
using System;
using Pipeline;
using Pipeline.Groups;
using SpoolerUpdater.Update.Steps;

namespace SpoolerUpdater.Update;

internal class UpdatePipeline : Pipeline.Pipeline
{
    public UpdatePipeline(IPipelineStepFactory pipelineStepFactory)
        : base(Guid.NewGuid(), Create(pipelineStepFactory))
    {
    }

    private static SerialPipelineStepGroup Create(IPipelineStepFactory stepFactory) =>
        stepFactory.Create<SerialPipelineStepGroup>(
            stepFactory.Create<VersionPathResolverStep>(),
            stepFactory.Create<PreviousVersionJobStorePathResolverStep>(),
            stepFactory.Create<ParallelPipelineStepGroup>(
                stepFactory.Create<StopSpoolerStep>(),
                stepFactory.Create<StopClientStep>()),
            stepFactory.Create<ParallelPipelineStepGroup>(
                stepFactory.Create<ConfigurationMigrationStep>(),
                stepFactory.Create<EventEngineScriptsMigrationStep>(),
                stepFactory.Create<MoveJobStoreStep>()),
            stepFactory.Create<SpoolerPortResolverStep>(),
            stepFactory.Create<UpdateSymlinkStep>(),
            stepFactory.Create<UpdateRegistryVersionStep>(),
            stepFactory.Create<ParallelPipelineStepGroup>(
                stepFactory.Create<StartClientStep>(),
                stepFactory.Create<StartSpoolerStep>()),
            stepFactory.Create<RemoveOldBinariesStep>());
}
