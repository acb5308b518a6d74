/*
 * Registers the spooler's services and builds its HTTP pipeline for the ASP.NET Core host, which
 * calls ConfigureServices before Configure. The spooler mode read from SpoolerOptions drives
 * several choices: which authentication schemes are registered, whether authorization middleware
 * runs, and whether the clients hub is mapped. ConfigureOptions binds each options type to a
 * configuration section with its own name and fills in default command timeouts. Endpoints are
 * served by controllers, the clients hub, and a catch-all pattern that forwards the remaining
 * requests to the job service. Start, stop and stopped events of the host lifetime are logged.
 */
using AutoMapper;
using Ipp.Server;
using Ipp.Server.JobRepository;
using Ipp.Server.Printers;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;
using WelsaRio.Api.Spooler.Models;
using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;
using Serilog.Settings.Configuration;
using Spooler.Api.Authentication;
using Spooler.Api.MappingProfiles;
using Spooler.Client;
using Spooler.Configuration;
using Spooler.Emergency;
using Spooler.Events;
using Spooler.Host.Middlewares;
using Spooler.JobDelivery.Core;
using Spooler.JobReception;
using Spooler.JobReception.Ipp;
using Spooler.JobReception.Store.Cloud;
using Spooler.JobServiceCommunication;
using Spooler.JobServiceCommunication.Commands;
using Spooler.JobServiceCommunication.StatusReporting;
using Spooler.Options;
using Spooler.ParserProcessWrapper;
using Spooler.Persistence;
using Spooler.Queues;
using Spooler.ReceivingPipeline.Installers;
using Spooler.ReceivingPipeline.Parser3D;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using TorleTec.Logging.Keywords;
using Command = WelsaRio.Api.JobService.Models.Command;
using BaseJobProperties = WelsaRio.Api.Spooler.Models.BaseJobProperties;
using JobProperties = WelsaRio.Api.Spooler.Models.JobProperties;

namespace Spooler.Host
{
    /// <summary>
    /// Startup class whose two public methods the host calls in order: ConfigureServices, then
    /// Configure.
    /// </summary>
    public class SpoolerWebHostStartup
    {
        /// <summary>
        /// Both arguments are supplied by the host; the configuration is read again in several
        /// places later, including after startup in ApplicationStarted.
        /// </summary>
        public SpoolerWebHostStartup(IConfiguration configuration, IHostEnvironment hostEnvironment)
        {
            Configuration = configuration;
            HostEnvironment = hostEnvironment;
        }

        public IConfiguration Configuration { get; set; }
        public IHostEnvironment HostEnvironment { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddOptions();
            ConfigureOptions(services);
            // Snapshot of SpoolerOptions taken once at registration time, so the mode and UI port
            // used for the installers and CORS below do not follow later configuration changes.
            var spoolerOptions = Configuration.GetOrDefault<SpoolerOptions>();
            var mode = spoolerOptions.Mode;

            services.InstallIppServer();

            var siteServerOptions = Configuration.GetOrDefault<SiteServerOptions>();
            // The site server selection strategy is read from its own section, separate from the
            // SpoolerOptions snapshot above.
            services.InstallJobServiceClient(mode, siteServerOptions.SiteServerSelectionStrategy);

            services.InstallCommandReceiving();

            services.InstallLinePrinterDaemon(Configuration.GetOrDefault<JobReceivingOptions>());
            services.InstallJobAnalysis();
            services.InstallParser3D();
            services.InstallJobDeliverer();
            services.InstallJobStore(mode);
            services.InstallPipeline(Configuration.GetOrDefault<JobReceivingOptions>());
            services.InstallQueues();

            services.InstallEventEngine(spoolerOptions);
            services.InstallIppMiddlewareService();

            services.AddCors(setup =>
            {
                setup.AddDefaultPolicy(builder =>
                {
                    builder
                        .WithOrigins($"http://localhost:{spoolerOptions.UserInterfacePort}")
                        .WithMethods("POST", "DELETE", "PUT")
                        .AllowAnyHeader();
                });
                // Named policy that takes effect only on endpoints that ask for it by name.
                setup.AddPolicy("AllowAllPolicy", builder =>
                {
                    builder
                        .AllowAnyOrigin()
                        .AllowAnyHeader();
                });
            });

            services.InstallStatusReporting();

            services
                .AddMvcCore(o =>
                {
                    // we are providing input and output formatters for Ipp which means
                    // it will be applied only for specific actions, the input formatter
                    // must be placed before default ones to be applied for specific actions
                    o.InputFormatters.Insert(0, new IppInputFormatter());
                    o.OutputFormatters.Insert(0, new IppOutputFormatter());
                })
                .AddAuthorization(options =>
                {
                    // Callers need a token accepted by the standard JWT bearer scheme and, when
                    // one is configured, the tenant claim.
                    options.AddPolicy("IdentityServer", policy =>
                    {
                        AddTenantIdValidation(policy);
                        policy.RequireAuthenticatedUser().AddAuthenticationSchemes(JwtBearerDefaults.AuthenticationScheme);
                    });
                    // Accepts an authenticated user from any of the five custom card, PIN and
                    // username-and-password schemes, plus the same tenant claim check.
                    options.AddPolicy("CloudTerminal", policy =>
                    {
                        AddTenantIdValidation(policy);
                        policy.RequireAuthenticatedUser().AddAuthenticationSchemes(
                            CustomAuthenticationHandler.CardScheme,
                            CustomAuthenticationHandler.PinScheme,
                            CustomAuthenticationHandler.PinPlainScheme,
                            CustomAuthenticationHandler.UsernameAndPasswordScheme,
                            CustomAuthenticationHandler.CardPlainScheme
                            );
                    });
                })
                .AddNewtonsoftJson(options =>
                {
                    // Lets JSON bodies that declare BaseJobProperties be read and written
                    // polymorphically, keyed on a property named kind.
                    options.SerializerSettings.Converters
                        .Add(new ExtendedPolymorphicConverter<BaseJobProperties, JobProperties>("kind"));
                });

            // AddAutoMapper registers the mapping profiles found in the assemblies of these marker
            // types.
            services.AddAutoMapper(
                typeof(JobServiceApiToSpoolerDomainMapper),
                typeof(SpoolerApiToSpoolerDomainMapper),
                typeof(SpoolerApiToJobServiceApiMapper),
                typeof(SpoolerModeMappingProfile),
                typeof(QueuesMappingProfile),
                typeof(FinishingOptionsMappingProfile));

            // In server mode, the custom handlers are registered under their scheme names with
            // JwtBearerOptions. Each name gets its own copy of the AuthorityOptions section
            // through the named Configure calls in ConfigureOptions.
            if (mode.IsServer())
            {
                services.AddAuthentication()
                    .AddScheme<JwtBearerOptions, CardAuthenticationHandler>(CustomAuthenticationHandler.CardScheme, null)
                    .AddScheme<JwtBearerOptions, CardAuthenticationHandler>(CustomAuthenticationHandler.CardPlainScheme, null)
                    .AddScheme<JwtBearerOptions, PinAuthenticationHandler>(CustomAuthenticationHandler.PinScheme, null)
                    .AddScheme<JwtBearerOptions, PinAuthenticationHandler>(CustomAuthenticationHandler.PinPlainScheme, null)
                    .AddScheme<JwtBearerOptions, UsernameAndPasswordAuthenticationHandler>(CustomAuthenticationHandler.UsernameAndPasswordScheme, null)
                    .AddJwtBearer(options =>
                    {

                        if (Configuration.GetOrDefault<SiteServerOptions>().DisableCertificateValidation)
                        {
                            options.BackchannelHttpHandler = new HttpClientHandler
                            {
                                ServerCertificateCustomValidationCallback = (_, _, _, _) => true
                            };
                        }
                    });
            }
            else
            {
                services.AddAuthentication()
                    .AddJwtBearer(options =>
                    {
                        options.TokenValidationParameters.ValidateIssuer = false;
                        options.TokenValidationParameters.ValidateAudience = false;
                        options.TokenValidationParameters.ValidateIssuerSigningKey = false;
                        options.TokenValidationParameters.ValidateLifetime = false;
                        options.UseSecurityTokenValidators = true;
                        var tokenHandler = (JwtSecurityTokenHandler)options.SecurityTokenValidators[0];
                        options.TokenValidationParameters.SignatureValidator = (token, _) => tokenHandler.ReadJwtToken(token);
                    });
                // Client mode never adds UseAuthorization. Without this setting, routing would
                // throw on any endpoint that carries authorization metadata, because no
                // authorization middleware ran for it.
                services.Configure<Microsoft.AspNetCore.Routing.RouteOptions>(o => o.SuppressCheckForUnhandledSecurityMetadata = true);
            }

            // If StartSpoolerClient is not set, the client starts everywhere except in the
            // Development environment. For example, with the setting unset and the environment
            // Development, the flag is false.
            services.InstallSpoolerClient(mode, spoolerOptions.StartSpoolerClient ?? !HostEnvironment.IsDevelopment());
            services.AddHttpContextAccessor();
            services.AddHttpForwarder();
            services.InstallEmergencyPrint(mode);
            services.InstallPersistence();
        }

        /// <summary>
        /// Binds a fresh SpoolerOptions from the "SpoolerOptions" section on each call. The
        /// required claim is added only when both TenantId and TenantIdClaimType are non-empty; for
        /// example, type "tid" with value "t1" requires that exact claim. If either is empty, the
        /// policy has no tenant check.
        /// </summary>
        private void AddTenantIdValidation(AuthorizationPolicyBuilder policy)
        {
            var spoolerOptions = new SpoolerOptions();
            Configuration.Bind(nameof(SpoolerOptions), spoolerOptions);

            if (!string.IsNullOrEmpty(spoolerOptions.TenantId) &&
                !string.IsNullOrEmpty(spoolerOptions.TenantIdClaimType))
            {
                policy.RequireClaim(spoolerOptions.TenantIdClaimType, spoolerOptions.TenantId);
            }
        }

        /// <summary>
        /// Each options type is registered against a section named after it. The command options
        /// get a fallback timeout through SetDefaultTimeout when their section leaves Timeout
        /// unset.
        /// </summary>
        private void ConfigureOptions(IServiceCollection services)
        {
            services.ConfigureOptionsUpdatedMonitor<SiteServerOptions>(Configuration.GetSection("SiteServerOptions"));
            services.ConfigureOptionsUpdatedMonitor<SpoolerOptions>(Configuration.GetSection("SpoolerOptions"));
            services.ConfigureOptionsUpdatedMonitor<JobDeliveryOptions>(Configuration.GetSection("JobDeliveryOptions"));
            services.ConfigureOptionsUpdatedMonitor<JobReceivingOptions>(Configuration.GetSection("JobReceivingOptions"));
            services.ConfigureOptionsUpdatedMonitor<JobAnalysisOptions>(Configuration.GetSection("JobAnalysisOptions"));
            services.ConfigureOptionsUpdatedMonitor<JobStoreOptions>(Configuration.GetSection("JobStoreOptions"));
            services.ConfigureOptionsUpdatedMonitor<SpoolerApiOptions>(Configuration.GetSection("SpoolerApiOptions"));
            services.ConfigureOptionsUpdatedMonitor<StatusReportingOptions>(Configuration.GetSection("StatusReportingOptions"));
            services.ConfigureOptionsUpdatedMonitor<SpoolerUpdateOptions>(Configuration.GetSection("SpoolerUpdateOptions"));
            services.ConfigureOptionsUpdatedMonitor<HttpServerOptions>(Configuration.GetSection("HttpServerOptions"));
            services.ConfigureOptionsUpdatedMonitor<ServerSpoolerAuthorityOptions>(Configuration.GetSection("ServerSpoolerAuthorityOptions"));
            services.ConfigureOptionsUpdatedMonitor<Printer>(Configuration.GetSection("Printer"));
            services.ConfigureOptionsUpdatedMonitor<IppJobReceivingOptions>(Configuration.GetSection("IppJobReceivingOptions"));
            services.ConfigureOptionsUpdatedMonitor<AuthenticationOptions>(Configuration.GetSection("AuthenticationOptions"));
            services.ConfigureOptionsUpdatedMonitor<RemoteJobStoreOptions>(Configuration.GetSection("RemoteJobStoreOptions"));
            services.ConfigureOptionsUpdatedMonitor<ServiceAccountOptions>(Configuration.GetSection("ServiceAccountOptions"));
            services.ConfigureOptionsUpdatedMonitor<IdentityProviderOptions>(Configuration.GetSection("IdentityProviderOptions"));
            services.ConfigureOptionsUpdatedMonitor<CommandOptions<PrintJobCommand>>(Configuration.GetSection("PrintJobCommand"),
                options => SetDefaultTimeout(options, TimeSpan.FromMinutes(30)));
            services.ConfigureOptionsUpdatedMonitor<CommandOptions<NotifyUserCommand>>(Configuration.GetSection("NotifyUserCommand"),
                options => SetDefaultTimeout(options, TimeSpan.FromSeconds(30)));
            services.ConfigureOptionsUpdatedMonitor<CommandOptions<UpdateConfigurationCommand>>(
                Configuration.GetSection("UpdateConfigurationCommand"),
                options => SetDefaultTimeout(options, TimeSpan.FromSeconds(30)));
            services.ConfigureOptionsUpdatedMonitor<CommandOptions<UpdateSpoolerCommand>>(
                Configuration.GetSection("UpdateSpoolerCommand"),
                options => SetDefaultTimeout(options, TimeSpan.FromMinutes(10)));
            services.ConfigureOptionsUpdatedMonitor<CommandOptions<DeleteJobCommand>>(Configuration.GetSection("DeleteJobCommand"),
                options => SetDefaultTimeout(options, TimeSpan.FromMinutes(10)));
            // Bound once here and captured by the lambda below. The preview command's default
            // timeout therefore comes from the RendererProcessTimeout value at startup, and this
            // object is never rebound.
            var jobAnalysisOptions = new JobAnalysisOptions();
            Configuration.Bind(nameof(JobAnalysisOptions), jobAnalysisOptions);
            services.ConfigureOptionsUpdatedMonitor<CommandOptions<GeneratePreviewCommand>>(Configuration.GetSection("GeneratePreviewCommand"),
                options => SetDefaultTimeout(options, jobAnalysisOptions.RendererProcessTimeout));

            // A different section from "ServiceAccountOptions" above; the job-service and storage
            // account options are nested under this one.
            var serviceAccountsSection = Configuration.GetSection("ServiceAccountsOptions");

            services.ConfigureOptionsUpdatedMonitor<JobServiceAccountOptions>(serviceAccountsSection.GetSection("JobServiceAccountOptions"));
            services.ConfigureOptionsUpdatedMonitor<PrintJobStorageAccountOptions>(serviceAccountsSection.GetSection("PrintJobStorageAccountOptions"));

            var authorityOptionsSection = Configuration.GetSection("AuthorityOptions");
            // Named options are looked up by scheme name, so every handler gets the same authority
            // settings only because each name is configured here.
            services.Configure<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme, authorityOptionsSection);
            services.Configure<JwtBearerOptions>("CloudTerminal", authorityOptionsSection);
            services.Configure<JwtBearerOptions>(CustomAuthenticationHandler.UsernameAndPasswordScheme, authorityOptionsSection);
            services.Configure<JwtBearerOptions>(CustomAuthenticationHandler.CardScheme, authorityOptionsSection);
            services.Configure<JwtBearerOptions>(CustomAuthenticationHandler.CardPlainScheme, authorityOptionsSection);
            services.Configure<JwtBearerOptions>(CustomAuthenticationHandler.PinScheme, authorityOptionsSection);
            services.Configure<JwtBearerOptions>(CustomAuthenticationHandler.PinPlainScheme, authorityOptionsSection);
        }

        /// <summary>
        /// Applies the fallback only when Timeout equals default(TimeSpan), which is zero. An
        /// explicitly configured zero is replaced as well. For example, a missing "PrintJobCommand"
        /// section yields 30 minutes.
        /// </summary>
        private static void SetDefaultTimeout<T>(CommandOptions<T> options, TimeSpan timeout) where T : Command
        {
            if (options.Timeout == default)
            {
                options.Timeout = timeout;
            }
        }

        /// <summary>
        /// Middleware order matters here. Correlation comes first, then the optional UI, then
        /// routing, CORS and authentication, then authorization in server mode only, and endpoints
        /// last.
        /// </summary>
        public void Configure(IApplicationBuilder app, IHostApplicationLifetime applicationLifetime,
            IHostEnvironment hostEnvironment, IOptions<SpoolerOptions> spoolerOptions, ILogger<SpoolerWebHostStartup> logger)
        {
            // Registered first so that it wraps every later middleware, including the user
            // interface.
            app.UseMiddleware<CorrelationMiddleware>();
            
            if (spoolerOptions.Value.Mode.IsClient() && spoolerOptions.Value.HostUserInterface)
            {
                // The UI is hosted only when the mode is a client mode and HostUserInterface is
                // set.
                app.UseUserInterface(spoolerOptions.Value.UserInterfacePort, hostEnvironment);
            }

            app.UseRouting();
            // Placed between UseRouting and UseEndpoints so CORS can see the selected endpoint's
            // policy.
            app.UseCors();
            app.UseAuthentication();

            // Matches the registration split in ConfigureServices: only server mode registers the
            // custom schemes and runs authorization; client mode suppresses the metadata check
            // instead.
            if (spoolerOptions.Value.Mode.IsServer())
            {
                app.UseAuthorization();
            }

            // Resolved once from the root provider and shared by every forwarded request.
            var jobServiceProxy = app.ApplicationServices.GetRequiredService<IJobServiceProxy>();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();

                // The clients hub exists only in client modes, where AddSignalR registers it.
                if (spoolerOptions.Value.Mode.IsClient())
                {
                    endpoints.MapClientsHub();
                }

                // Controller routes under /jobs take precedence; the rest go to the job service.
                endpoints.Map(jobServiceProxy.RequestPattern, context => jobServiceProxy.ForwardRequest(context).AsTask());
            });

            // These callbacks run on the host's lifetime events, after Configure has returned.
            applicationLifetime.ApplicationStarted.Register(() => ApplicationStarted(logger));
            applicationLifetime.ApplicationStopping.Register(() => ApplicationStopping(logger));
            applicationLifetime.ApplicationStopped.Register(() => ApplicationStopped(logger));
        }


        /// <summary>
        /// Logs the mode and the full configuration. The spooler identifier is read from the
        /// dictionary under "SpoolerOptions:Guid" and parsed. A missing key throws
        /// KeyNotFoundException, and a value that is not a GUID throws FormatException.
        /// </summary>
        private void ApplicationStarted(ILogger<SpoolerWebHostStartup> logger)
        {
            // Reads the mode again from configuration, not from the snapshot taken in
            // ConfigureServices.
            var mode = Configuration.GetOrDefault<SpoolerOptions>().Mode;
            logger.LogInformation("Spooler started. {LogId}", LogId.SpoolerStarted);

            var configurationDictionary = Configuration.AsEnumerable().ToDictionary(pair => pair.Key, pair => pair.ObfuscatedValue());

            logger.LogInformation("Spooler identifier: {@SpoolerGuid}", Guid.Parse(configurationDictionary["SpoolerOptions:Guid"]));
            logger.LogInformation("Spooler mode: {SpoolerMode}", mode.ToString());
            logger.LogInformation("Active configuration: {@Configuration}", configurationDictionary);
        }

        private void ApplicationStopping(ILogger<SpoolerWebHostStartup> logger)
        {
            // Logged when shutdown begins, before ApplicationStopped.
            logger.LogInformation("Stopping spooler");
        }

        private void ApplicationStopped(ILogger<SpoolerWebHostStartup> logger)
        {
            // Intentionally NOT logging LogId.SpoolerStopped
            // This way PG_MCAS (or any hosting solution keeping logs) can find
            //  if a spooler have ended gracefully (by calling spooler.exe /y) 
            //  or if a Spoole have simply crashed

            logger.LogInformation("Spooler stopped gracefully.");
        }
    }
}
