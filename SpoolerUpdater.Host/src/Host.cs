using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Events;
using Spooler.Client.Lifecycle;
using Spooler.Options;
using SpoolerUpdater.Configuration;

namespace SpoolerUpdater.Host;

public static class Host
{
    public static async Task Main(string[] args)
    {
        // Relative paths such as the "update.log" file and "configuration/local.json" resolve
        // against the assembly folder rather than wherever the tool was launched from.
        var root = Path.GetDirectoryName(typeof(Host).Assembly.Location)!;
        Directory.SetCurrentDirectory(root);

        var builder = new HostBuilder()
            .UseContentRoot(root)
            .ConfigureServices(ConfigureServices)
            .ConfigureAppConfiguration(ConfigureAppConfiguration)
            .UseConsoleLifetime()
            .UseSerilog(ConfigureLogger);

        var host = builder.Build();
        // Returns once the lifecycle service calls StopApplication or the console sends Ctrl+C or
        // SIGTERM.
        await host.RunAsync();
    }

    private static void ConfigureLogger(
        HostBuilderContext context,
        LoggerConfiguration configuration)
    {
        configuration
            .MinimumLevel.Debug()
            .WriteTo.File(
                "update.log",
                LogEventLevel.Debug,
                "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] ({SourceContext}) {Message}{NewLine}{Exception}",
                fileSizeLimitBytes: 1073741824,
                retainedFileCountLimit: 31
            )
            .WriteTo.Console(
                LogEventLevel.Debug,
                "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}"
            );
    }

    private static void ConfigureServices(
        HostBuilderContext context,
        IServiceCollection services)
    {
        services.ConfigureOptionsUpdatedMonitor<SpoolerOptions>(
            context.Configuration.GetSection("SpoolerOptions")
        );

        services.ConfigureOptionsUpdatedMonitor<SpoolerUpdaterOptions>(
            context.Configuration.GetSection("SpoolerUpdaterOptions")
        );

        services.ConfigureOptionsUpdatedMonitor<SpoolerClientLifecycleOptions>(
            context.Configuration.GetSection("SpoolerClientLifecycleOptions")
        );

        services.ConfigureOptionsUpdatedMonitor<ConfigurationReloadOptions>(
            context.Configuration.GetSection("ConfigurationReloadOptions")
        );

        // Registered before the updater services; the update runs only once ApplicationStarted
        // fires, after every hosted service has started.
        services.AddHostedService<HostLifecycleService>();

        Installer.InstallSpoolerUpdater(services);
#if STAND_INS
        // Builds made with -p:StandIns=true only: stand-ins from stubs/ for the service manager
        // and link calls on a platform that registers none.
        SpoolerUpdater.StandIns.StandInsInstaller.InstallStandIns(services);
#endif
    }

    private static void ConfigureAppConfiguration(
        HostBuilderContext context,
        IConfigurationBuilder config)
    {
        // The settings file is required, so start-up fails if it is missing; reloadOnChange lets
        // options monitors see edits made during the run.
        config.AddJsonFile(Path.Combine("configuration", "local.json"), optional: false, reloadOnChange: true);
    }
}
