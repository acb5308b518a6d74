/*
 * Registers what is needed to talk to the JobService: a site server selector picked by strategy,
 * the site server provider, the forwarding proxy, two typed HTTP clients, and the token provider
 * and synchronization handler that fit the spooler mode. Both clients share a primary handler that
 * honors the certificate-validation option, and a per-request policy retries job and print-session
 * calls forever with capped exponential backoff. Only the main client also gets
 * BaseUriDelegatingHandler, so only its requests are redirected to the selected site server.
 */
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Polly;
using WelsaRio.Api.JobService;
using Spooler.Client.Authentication;
using Spooler.Configuration;
using Spooler.Configuration.ParseSiteServerService;
using Spooler.Configuration.SiteServerResolution;
using Spooler.Configuration.SiteServerResolution.Selectors;
using Spooler.JobServiceCommunication.Commands;
using Spooler.Options;

namespace Spooler.JobServiceCommunication
{
    public static class JobServiceClientInstaller
    {
        public static void InstallJobServiceClient(this IServiceCollection services, SpoolerMode spoolerMode, SiteServerSelectionStrategy siteServerSelectionStrategy)
        {
            Type selectorType;
            switch (siteServerSelectionStrategy)
            {
                case SiteServerSelectionStrategy.Random:
                    selectorType = typeof(RandomSiteServerSelector);
                    break;
                case SiteServerSelectionStrategy.RoundRobin:
                    selectorType = typeof(RoundRobinSiteServerSelector);
                    break;
                case SiteServerSelectionStrategy.Latency:
                    selectorType = typeof(LatencySiteServerSelector);
                    break;
                // Unknown strategy values fall back to random selection.
                default:
                    selectorType = typeof(RandomSiteServerSelector);
                    break;
            }

            services.AddSingleton(typeof(ISiteServerSelector), selectorType);

            services.AddSingleton<ILocalOptions, LocalOptions>();
            services.AddSingleton<ISiteServerProvider, SiteServerProvider>();

            services.AddSingleton<IJobServiceProxy, JobServiceProxy>();

            // Resolves through the SignalR receiving service's own registration instead of
            // constructing a separate connection object.
            services.AddSingleton<ISiteServerConnection>(ctx => ctx.GetRequiredService<SignalRCommandReceivingService>());

            services.AddTransient<BaseUriDelegatingHandler>();

            // The policy handler runs inside the client, so HttpClient.Timeout would bound the
            // whole retry sequence; an infinite timeout lets the forever-retry keep going until
            // the caller's token cancels.
            services.AddHttpClient<IJobService, JobServiceClient>(client => { client.Timeout = System.Threading.Timeout.InfiniteTimeSpan; })
                .ConfigurePrimaryHttpMessageHandler(ConfigureHttpMessageHandlerCallback)
                .ConfigureHttpMessageHandlerBuilder(builder => builder.AdditionalHandlers.Add(builder.Services.GetRequiredService<BaseUriDelegatingHandler>()))
                .AddPolicyHandler(PolicySelector);

            // Here the 30 seconds cover all retries together, so a failing /jobs call on this
            // client stops retrying once that time runs out.
            services.AddHttpClient<IFreeformJobServiceClient, FreeformJobServiceClient>(client => client.Timeout = TimeSpan.FromSeconds(30))
                .ConfigurePrimaryHttpMessageHandler(ConfigureHttpMessageHandlerCallback)
                .AddPolicyHandler(PolicySelector);


            // The typed client is resolved anew on each call of the factory, so callers get a
            // fresh instance built on the factory's pooled handlers.
            services.AddSingleton<Func<IFreeformJobServiceClient>>(services => () => services.GetRequiredService<IFreeformJobServiceClient>());
            services.AddSingleton<IRemoteEdgeSiteServersService, RemoteEdgeSiteServersService>();
            services.AddScoped<IScopedRemoteEdgeSiteServersService, ScopedRemoteEdgeSiteServersService>();

            services.AddMemoryCache();


            // Server modes fetch tokens over HTTP and skip offline synchronization; any other mode
            // uses the client-mode synchronization handler.
            if (spoolerMode.IsServer())
            {
                if (spoolerMode == SpoolerMode.Cloud)
                {
                    services.AddHttpClient<IAuthenticationTokenProvider, CloudSpoolerAuthenticationTokenProvider>().ConfigurePrimaryHttpMessageHandler(ConfigureHttpMessageHandlerCallback);
                }
                else
                {
                    services.AddHttpClient<IAuthenticationTokenProvider, ServerSpoolerAuthenticationTokenProvider>().ConfigurePrimaryHttpMessageHandler(ConfigureHttpMessageHandlerCallback);
                }

                services.AddSingleton<IJobSynchronizationHandler, ServerModeJobSynchronizationHandler>();
            }
            else
            {
                services.AddSingleton<IJobSynchronizationHandler, ClientModeJobSynchronizationHandler>();
            }
        }

        /// <summary>
        /// Called by the HTTP client factory whenever it builds a primary handler, so the option is
        /// reread and the warning logged again each time handlers are rebuilt.
        /// </summary>
        private static HttpMessageHandler ConfigureHttpMessageHandlerCallback(IServiceProvider provider)
        {
            var options = provider.GetService<IOptions<SiteServerOptions>>();
            var logger = provider.GetService<ILogger<JobServiceClient>>();
            var disableCertificateValidation = options.Value.DisableCertificateValidation;
            if (disableCertificateValidation)
            {
                logger.LogWarning("Certificate validation is disabled. Client will communicate with server even when the server certificate is not valid.");
            }

            return new DefaultClientHandler(disableCertificateValidation, provider.GetService<ILogger<DefaultClientHandler>>());
        }

        /// <summary>
        /// Picks a policy per request by path: paths starting with /jobs or /print-session get the
        /// forever-retry policy, all others pass through unchanged. The comparison is
        /// case-sensitive, so /Jobs is not retried.
        /// </summary>
        private static IAsyncPolicy<HttpResponseMessage> PolicySelector(IServiceProvider serviceProvider, HttpRequestMessage requestMessage)
        {
            var absolutePath = requestMessage.RequestUri!.AbsolutePath;

            if (absolutePath.StartsWith("/jobs") || absolutePath.StartsWith("/print-session"))
            {
                return RetryWithTimeoutIndefinitely();
            }

            return Policy.NoOpAsync<HttpResponseMessage>();
        }

        /// <summary>
        /// Retries on any response that is not a success, 401 or 403, and on HttpRequestException
        /// or TaskCanceledException; authorization failures come back to the caller, which for 401
        /// can refresh its token.
        /// </summary>
        private static IAsyncPolicy<HttpResponseMessage> RetryWithTimeoutIndefinitely()
        {
            return Policy<HttpResponseMessage>
                .HandleResult(message => !(message.IsSuccessStatusCode || message.StatusCode == System.Net.HttpStatusCode.Unauthorized || message.StatusCode == System.Net.HttpStatusCode.Forbidden))
                .Or<HttpRequestException>()
                .Or<TaskCanceledException>()
                .WaitAndRetryForeverAsync(ExponentialBackoff);
        }

        private static TimeSpan ExponentialBackoff(int retryAttempt)
        {
            // The delay is 2^attempt seconds capped at 100: attempts 1 to 6 wait 2, 4, 8, 16, 32
            // and 64 s, and from attempt 7 (2^7 = 128) every wait is 100 s.
            return TimeSpan.FromSeconds(Math.Min(Math.Pow(2, retryAttempt), 100));
        }
    }
}
