/*
 * Builds and runs the spooler's generic host. The constructor replaces the global Serilog logger
 * using the logging JSON file. InitializeWebHost assembles a layered configuration, the Kestrel
 * endpoints and the startup class into SpoolerWebHost. Run migrates the database and starts the
 * host, while Stop and Dispose act on that same host. InitializeWebHost must be called before Run
 * or Stop, since both use SpoolerWebHost without a null check.
 */
using Destructurama;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;
using Spooler.Configuration;
using Spooler.Configuration.Remote;
using Spooler.Configuration.Remote.Dhcp;
using Spooler.Persistence;
using System;
using System.Reflection;
using System.Threading.Tasks;
using TorleTec.Logging.Scope;
using ILogger = Serilog.ILogger;

namespace Spooler.Host
{
    public sealed class SpoolerBootstrapper : IDisposable
    {
        private readonly ILogger logger;
        private readonly ILoggerFactory loggerFactory;

        public SpoolerBootstrapper()
        {
            // Must run before the fields below are set, because ForContext and the factory capture
            // whatever Log.Logger is at that moment.
            this.ConfigureLoggingForStartup();

            this.logger = Log.Logger.ForContext<SpoolerBootstrapper>();
            this.loggerFactory = new SerilogLoggerFactory(Log.Logger);
        }

        public IHost SpoolerWebHost { get; private set; }

        public void Dispose()
        {
            this.SpoolerWebHost?.Dispose();
        }

        private void ConfigureLoggingForStartup()
        {
            // Logging settings come from the current directory before any host configuration
            // exists; the file is not optional, so its absence makes Build throw.
            var logConfiguration = new ConfigurationBuilder()
                .SetBasePath(System.IO.Directory.GetCurrentDirectory())
                .AddJsonFile(ConfigurationPaths.Logging)
                .Build();

            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(logConfiguration)
                .Enrich.With(new ComponentNameEnricher(nameof(Spooler)))
                .Destructure.JsonNetTypes()
                .CreateLogger();
        }

        public Task Run()
        {
            // SpoolerContext is resolved in its own scope and disposed with it, and migration
            // completes before RunAsync starts serving requests.
            using (var scope = this.SpoolerWebHost.Services
                .GetService<IServiceScopeFactory>()
                .CreateScope())
            {
                this.logger.Information("Starting database migration");
                scope.ServiceProvider.GetRequiredService<SpoolerContext>().Migrate();
                this.logger.Information("Database migration finished");
            }

            this.logger.Information("Starting Spooler Web Host");
            return this.SpoolerWebHost.RunAsync();
        }

        public void InitializeWebHost()
        {
            IHost BuildWebHost()
            {
                // Each notifier is created once and shared: the same instance is registered as a
                // singleton and passed to the configuration sources below.
                IConfigurationUpdateNotifier configurationUpdateNotifier = new ConfigurationUpdateNotifier();
                IConfigurationLoadNotifier configurationLoadNotifier = new ConfigurationLoadNotifier();
                IConfigurationLoadFailedNotifier configurationLoadFailedNotifier = new ConfigurationLoadFailedNotifier();

                var builder = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
                    .ConfigureWebHostDefaults(
                        webBuilder =>
                        {
                            webBuilder.ConfigureKestrel(
                                options =>
                                {
                                    // The endpoint logger comes from the host's logger factory,
                                    // which UseSerilog wires to Log.Logger.
                                    options.SetupKestrel(
                                        options.ApplicationServices
                                               .GetRequiredService<ILoggerFactory>()
                                               .CreateLogger("Endpoint Initializer"));
                                });

                            webBuilder.UseStartup<SpoolerWebHostStartup>();
                        })
                    .ConfigureServices(
                        services =>
                        {
                            services.AddSingleton(configurationUpdateNotifier);
                        })
                    .ConfigureServices(
                        services =>
                        {
                            services.AddSingleton(configurationLoadNotifier);
                            services.AddSingleton(configurationLoadFailedNotifier);
                        })
                    .UseContentRoot(Directory.GetCurrentDirectory())
                    .ConfigureAppConfiguration((context, builder) =>
                    {
                        // Starts from the host's default sources through builder.Build() and then
                        // layers files on top. Later sources override earlier ones, so environment
                        // variables beat every JSON file. Logging and Local are required, so a
                        // missing one fails the build.
                        var baseConfiguration = new ConfigurationBuilder()
                            .SetBasePath(context.HostingEnvironment.ContentRootPath)
                            .AddConfiguration(builder.Build())
                            .AddJsonFile(ConfigurationPaths.FromInstaller, optional: true, reloadOnChange: true)
                            .AddJsonFile(ConfigurationPaths.CachedRessc, optional: true, reloadOnChange: true)
                            .AddJsonFile(ConfigurationPaths.Printer, optional: true, reloadOnChange: true)
                            .AddJsonFile(ConfigurationPaths.Logging, optional: false, reloadOnChange: true)
                            .AddJsonFile(ConfigurationPaths.Local, optional: false, reloadOnChange: true)
                            .AddSpoolerGuid(ConfigurationPaths.Static, loggerFactory)
                            .AddEnvironmentVariables();

                        if (context.HostingEnvironment.IsDevelopment())
                        {
                            // Added after environment variables, so in Development these files
                            // override them as well.
                            baseConfiguration
                                .AddJsonFile(ConfigurationPaths.DevelopmentConfiguration, optional: false, reloadOnChange: true)
                                .AddJsonFile(ConfigurationPaths.DevelopmentLocal, optional: true, reloadOnChange: true);
                        }

                        var localConfiguration = baseConfiguration.Build();

                        // The local configuration is built first so the DHCP discovery source can
                        // read it; values from that source are layered over the local ones.
                        var includingDhcpConfiguration = new ConfigurationBuilder()
                            .SetBasePath(context.HostingEnvironment.ContentRootPath)
                            .AddConfiguration(localConfiguration)
                            .Add(new DhcpDiscoveryConfigurationSource(localConfiguration, this.loggerFactory, configurationLoadFailedNotifier))
                            .Build();

                        // The default sources are cleared because they already sit inside
                        // includingDhcpConfiguration through builder.Build() above. The
                        // AddWelsaRio source is added first and includingDhcpConfiguration last,
                        // so local, environment and DHCP values take precedence over it.
                        builder.Sources.Clear();

                        builder.AddWelsaRio(
                                   context.HostingEnvironment.ContentRootFileProvider,
                                   new ConfigurationFileAddressProvider(includingDhcpConfiguration),
                                   ConfigurationPaths.Cached,
                                   configurationUpdateNotifier,
                                   configurationLoadNotifier,
                                   configurationLoadFailedNotifier)
                               .AddConfiguration(includingDhcpConfiguration);
                    })
                    .UseSerilog(Log.Logger);

                return builder.Build();
            }
                
            // A second call keeps the existing host and builds nothing.
            if (this.SpoolerWebHost != null)
            {
                return;
            }

            logger.Information("Starting Spooler {Version} Web Host initialization", Assembly.GetEntryAssembly()?.GetName().Version);
            try
            {
                this.SpoolerWebHost = BuildWebHost();
            }
            catch (Exception e)
            {
                logger.Error(e, "There was an error during Spooler Web Host initialization");
                // The failure is logged here and rethrown, so the caller still sees it.
                throw;
            }
        }

        /// <summary>
        /// Requests a graceful stop; the RunAsync task returned by Run completes once the host has
        /// stopped.
        /// </summary>
        public Task Stop()
        {
            this.logger.Information("Stopping Web Host");
            return this.SpoolerWebHost.StopAsync();
        }
    }
}
