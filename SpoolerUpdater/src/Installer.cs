/*
 * Registers everything the updater needs in a dependency-injection container: the pipeline steps,
 * step groups and the two pipelines, the configuration migrations, the client lifecycle services,
 * and the platform-specific spooler and file helpers. InstallSpoolerUpdater is the public entry
 * point. It calls the two private helpers and the client lifecycle installer first, then adds
 * shared services, then picks implementations by operating system at registration time. The two
 * pipelines and the executor are singletons, so each pipeline's step tree is built once, in its
 * constructor, when that pipeline is first resolved.
 */
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using Pipeline;
using Pipeline.Groups;
using SpoolerUpdater.Configuration;
using SpoolerUpdater.Configuration.Migrations;
using SpoolerUpdater.FileSystem;
using SpoolerUpdater.FileSystem.OSX;
using SpoolerUpdater.FileSystem.Windows;
using SpoolerUpdater.SpoolerLifecycle;
using SpoolerUpdater.SpoolerLifecycle.OSX;
using SpoolerUpdater.SpoolerLifecycle.Windows;
using SpoolerUpdater.Update;
using SpoolerUpdater.Update.Steps;

namespace SpoolerUpdater;

public static class Installer
{
    public static IServiceCollection InstallSpoolerUpdater(this IServiceCollection services)
    {
        services.InstallPipeline();
        services.AddOptions();
        services.InstallConfigurationMigrations();
        Spooler.Client.Lifecycle.Installer.InstallSpoolerClientLifecycle(services);

        services.AddTransient<IFileSystem, System.IO.Abstractions.FileSystem>();
        services.AddTransient<IConfigurationReload, ConfigurationReload>();
        services.AddSingleton<IVersionPathResolver, VersionPathResolver>();
        services.AddSingleton<ISpoolerUpdateExecutor, SpoolerUpdateExecutor>();
        services.AddSingleton<IConfigurationReaderWriter, ConfigurationReaderWriter>();
        services.AddSingleton<IConfigurationStructureValidator, ConfigurationStructureValidator>();
        services.AddSingleton<IRegistryWrapper, RegistryWrapper>();
        services.AddSingleton<IRuntimeInformationWrapper, RuntimeInformationWrapper>();
        services.AddSingleton<ISpoolerState, SpoolerState>();

        // The platform check runs once while the container is being built. On a system that is
        // neither Windows nor macOS, no ISpoolerManager or IFileUtilities is registered. Services
        // that take them in their constructors, such as VersionPathResolver, then cannot be
        // resolved there.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            services.AddSingleton<IWindowsServiceManager, WindowsServiceManager>();
            services.AddSingleton<ISpoolerManager, WindowsSpoolerManager>();
            services.AddSingleton<IFileUtilities, WindowsNativeFileUtilities>();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            services.AddSingleton<ISpoolerManager, OSXSpoolerManager>();
            services.AddSingleton<IFileUtilities, OSXNativeFileUtilities>();
        }

        return services;
    }

    private static IServiceCollection InstallPipeline(this IServiceCollection services)
    {
        // Steps and groups are registered under their concrete types, the same types the pipelines
        // name when they call the step factory.
        services.AddTransient<StartClientStep>();
        services.AddTransient<StartSpoolerStep>();
        services.AddTransient<StopClientStep>();
        services.AddTransient<StopSpoolerStep>();
        services.AddTransient<UpdateSymlinkStep>();
        services.AddTransient<UpdateRegistryVersionStep>();
        services.AddTransient<SpoolerPortResolverStep>();
        services.AddTransient<ConfigurationMigrationStep>();
        services.AddTransient<VersionPathResolverStep>();
        services.AddTransient<PreviousVersionJobStorePathResolverStep>();
        services.AddTransient<MoveJobStoreStep>();
        services.AddTransient<RemoveOldBinariesStep>();
        services.AddTransient<EventEngineScriptsMigrationStep>();

        services.AddTransient<SerialPipelineStepGroup>();
        services.AddTransient<ParallelPipelineStepGroup>();
        services.AddSingleton<IPipelineStepFactory, PipelineStepFactory>();

        services.AddSingleton<UpdatePipeline>();
        services.AddSingleton<RollbackPipeline>();

        return services;
    }

    private static IServiceCollection InstallConfigurationMigrations(this IServiceCollection services)
    {
        services.AddSingleton<IMigrationChain, MigrationChain>();
        // Registering several IMigration implementations keeps all of them. Resolving
        // IEnumerable<IMigration> yields the three in this order, while resolving a single
        // IMigration gives only the last one.
        services.AddTransient<IMigration, MigrationFrom_1_0_0_79>();
        services.AddTransient<IMigration, MigrationFrom_1_0_0_130>();
        services.AddTransient<IMigration, MigrationFrom_6_0_79>();

        return services;
    }
}
