/*
 * Migrates the spooler configuration from the previous version's directory into the next
 * version's. Execute reads the two version paths and the previous Version from the pipeline
 * context and derives each version's configuration folder. It then checks the two folder
 * structures with the structure validator, runs the migration chain from the previous version, and
 * waits for configuration reloading to settle. Any failure returns false. Because the step cancels
 * the pipeline on error, such a failure fails the update and the executor attempts a rollback.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pipeline.Context;
using Pipeline.Steps;
using SpoolerUpdater.Configuration;

namespace SpoolerUpdater.Update.Steps;

public class ConfigurationMigrationStep : PipelineStep
{
    private readonly IConfigurationReload configurationReload;
    private readonly IConfigurationStructureValidator configurationStructureValidator;
    private readonly IFileSystem fileSystem;
    private readonly IMigrationChain migrationChain;

    public ConfigurationMigrationStep(IMigrationChain migrationChain,
        IConfigurationStructureValidator configurationStructureValidator, IFileSystem fileSystem,
        IConfigurationReload configurationReload, ILogger<ConfigurationMigrationStep> logger) : base(logger)
    {
        this.migrationChain = migrationChain;
        this.configurationStructureValidator = configurationStructureValidator;
        this.fileSystem = fileSystem;
        this.configurationReload = configurationReload;
    }

    public override bool CancelPipelineOnError => true;

    /// <summary>
    /// Validate only checks that the three items exist. Their types are checked in Execute, which
    /// treats a wrong type the same as a missing item.
    /// </summary>
    protected override bool Validate(IPipelineContext context) =>
        context.Items.ContainsKey(PipelineKeys.PreviousVersionPath) &&
        context.Items.ContainsKey(PipelineKeys.NextVersionPath) &&
        context.Items.ContainsKey(PipelineKeys.PreviousVersion);

    protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
    {
        if (!context.Items.TryGetValue(PipelineKeys.PreviousVersionPath, out var previousPathObject))
        {
            logger.LogError("Cannot migrate configuration because the path to the previous Spooler version has not been set");
            return false;
        }

        if (previousPathObject is not string previousPath)
        {
            logger.LogError("Cannot migrate configuration because the path to the previous Spooler version is not a string");
            return false;
        }

        if (!context.Items.TryGetValue(PipelineKeys.NextVersionPath, out var nextPathObject))
        {
            logger.LogError("Cannot migrate configuration because the path to the next Spooler version has not been set");
            return false;
        }

        if (nextPathObject is not string nextPath)
        {
            logger.LogError("Cannot migrate configuration because the path to the next Spooler version is not a string");
            return false;
        }

        if (!context.Items.TryGetValue(PipelineKeys.PreviousVersion, out var previousVersionObject))
        {
            logger.LogError("Cannot migrate configuration because the previous spooler version has not been set");
            return false;
        }

        if (previousVersionObject is not Version previousVersion)
        {
            logger.LogError("Cannot migrate configuration because the previous spooler version is not a Version object");
            return false;
        }

        // For example, a previous path of versions/A and a next path of versions/B give
        // versions/A/configuration and versions/B/configuration.
        var previousConfigurationPath = fileSystem.Path.Combine(previousPath, "configuration");
        var nextConfigurationPath = fileSystem.Path.Combine(nextPath, "configuration");

        // When the validator or the chain rejects the migration, this step logs nothing of its
        // own; it just returns false.
        if (!configurationStructureValidator.Validate(previousConfigurationPath, nextConfigurationPath))
        {
            return false;
        }

        logger.LogInformation("Migrating configuration from {PreviousConfigurationPath} to {NextConfigurationPath}",
            previousConfigurationPath, nextConfigurationPath);
        if (!migrationChain.Migrate(previousVersion, previousConfigurationPath, nextConfigurationPath))
        {
            return false;
        }

        // Awaiting here keeps the step from reporting success until WaitUntilNoMoreChanges
        // completes.
        await configurationReload.WaitUntilNoMoreChanges();

        return true;
    }
}
