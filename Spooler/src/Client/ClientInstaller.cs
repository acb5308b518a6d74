/*
 * Registers the spooler's client-side services and wires the HTTP pieces the client needs.
 * InstallSpoolerClient chooses the service set by mode. In client mode it adds the real command,
 * token, client and connection-tracking singletons, plus SignalR and SPA static file support;
 * otherwise it adds server-spooling variants of the command and client services. UseUserInterface
 * sends requests arriving on the user-interface port into the single-page app middleware, and
 * MapClientsHub exposes the SignalR hub the clients connect to.
 */
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.SpaServices.ReactDevelopmentServer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Spooler.Client.Authentication;
using Spooler.Client.Connections;
using Spooler.Client.Connections.FakeServices;
using Spooler.Client.Lifecycle;
using Spooler.Options;

namespace Spooler.Client
{
    public static class ClientInstaller
    {
        private const string clientUserInterfacePath = "user-interface";
        private const string clientsHub = "/clientshub";

        public static void InstallSpoolerClient(this IServiceCollection services, SpoolerMode spoolerMode, bool startClient)
        {
            if (spoolerMode.IsClient())
            {
                services.AddSingleton<IClientCommandService, ClientCommandService>();
                services.AddSingleton<IAuthenticationTokenProvider, ClientAuthenticationTokenProvider>();
                services.AddSingleton<IClientService, ClientService>();
                services.AddSingleton<IClientConnectionsTracker, ClientConnectionsTracker>();

                services.AddSignalR();
                services.AddSpaStaticFiles(options => { options.RootPath = clientUserInterfacePath; });

                // The lifecycle services and the hosted service are registered only when
                // startClient is true, so without it the client services exist but nothing starts
                // clients when the host starts.
                if (startClient)
                {
                    Lifecycle.Installer.InstallSpoolerClientLifecycle(services);
                    services.AddHostedService<SpoolerClientLifecycleHostedService>();
                }
            }
            else
            {
                services.AddSingleton<IClientCommandService, ServerSpoolingClientCommandService>();
                services.AddSingleton<IClientService, ServerSpoolingClientService>();
            }
        }

        public static void UseUserInterface(this IApplicationBuilder applicationBuilder, int userInterfacePort,
            IHostEnvironment environment)
        {
            // The branch is chosen by the request's Host port; a request whose Host header carries
            // no port has a null Port and never matches.
            applicationBuilder.UseWhen(
                context => context.Request.Host.Port == userInterfacePort,
                builder =>
                {
                    applicationBuilder.UseStaticFiles();

                    applicationBuilder.UseSpaStaticFiles();

                    builder.UseSpa(spaBuilder =>
                    {
                        if (environment.IsProduction())
                        {
                            // In production the default page is read from the user-interface
                            // folder under the current working directory, the same folder given to
                            // AddSpaStaticFiles.
                            spaBuilder.Options.DefaultPageStaticFileOptions = new StaticFileOptions
                            {
                                FileProvider = new PhysicalFileProvider(Path.Combine(Directory.GetCurrentDirectory(),
                                    clientUserInterfacePath))
                            };
                        }
                        else if (environment.IsDevelopment())
                        {
                            // In development the source path climbs six directories above the
                            // working directory and then goes into client/user-interface, so it
                            // depends on where the process is started from.
                            spaBuilder.Options.SourcePath = Path.Combine(Directory.GetCurrentDirectory(),
                                "..",
                                "..",
                                "..",
                                "..",
                                "..",
                                "..",
                                "client",
                                clientUserInterfacePath);
                            spaBuilder.Options.PackageManagerCommand = "yarn";

                            // Runs the package script named start through yarn and proxies SPA
                            // requests to that development server.
                            spaBuilder.UseReactDevelopmentServer("start");
                        }
                    });
                });
        }

        public static void MapClientsHub(this IEndpointRouteBuilder builder)
        {
            builder.MapHub<ClientsHub>(clientsHub);
        }
    }
}
