/*
 * Forwards incoming ASP.NET Core requests under /jobs to the JobService address of the currently
 * selected site server through YARP's forwarder. One HttpMessageInvoker over one
 * SocketsHttpHandler is built in the constructor and reused for every forwarded request; it turns
 * off proxy use, redirects, decompression and cookies so traffic passes through as sent, and
 * accepts any certificate when the site server option disables validation. The site server is
 * looked up per request, so a new selection applies to the next forwarded call. Forwarding
 * failures are only logged here.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Yarp.ReverseProxy.Forwarder;
using Spooler.Configuration.SiteServerResolution;
using Spooler.Options;

namespace Spooler.JobServiceCommunication
{
    public class JobServiceProxy : IJobServiceProxy
    {
        private readonly IHttpForwarder forwarder;
        private readonly ISiteServerProvider siteServerProvider;
        private readonly ILogger<JobServiceProxy> logger;
        private readonly HttpMessageInvoker httpMessageInvoker;

        public JobServiceProxy(IHttpForwarder forwarder, ISiteServerProvider siteServerProvider, IOptions<SiteServerOptions> siteServerOptions, ILogger<JobServiceProxy> logger)
        {
            this.forwarder = forwarder;
            this.siteServerProvider = siteServerProvider;
            this.logger = logger;

            var httpClientHandler = new SocketsHttpHandler()
            {
                UseProxy = false,
                AllowAutoRedirect = false,
                AutomaticDecompression = DecompressionMethods.None,
                UseCookies = false,
                SslOptions = !siteServerOptions.Value.DisableCertificateValidation ? new SslClientAuthenticationOptions() :
                    new SslClientAuthenticationOptions()
                    {
                        RemoteCertificateValidationCallback = (_, _, _ ,_) => true
                    }
            };
            // Built once and kept for the proxy's lifetime, so connections are pooled across
            // forwarded requests of this singleton.
            httpMessageInvoker = new HttpMessageInvoker(httpClientHandler);
        }

        /// <summary>
        /// Catch-all route template: any path below /jobs is forwarded.
        /// </summary>
        public string RequestPattern => "/jobs/{**slug}";

        public async ValueTask ForwardRequest(Microsoft.AspNetCore.Http.HttpContext httpContext)
        {
            var originalRequest = httpContext.Request;

            var originalSiteServer = await siteServerProvider.Retrieve();
            var destinationAddress = originalSiteServer.GetJobServiceAddress();

            logger.LogDebug("Forwarding {HttpMethod} on {Path} to {Destination}", originalRequest.Method, originalRequest.Path, destinationAddress);
            // Failures come back as a ForwarderError value, not as an exception.
            var forwardingError = await forwarder.SendAsync(httpContext, destinationAddress, httpMessageInvoker);

            if (forwardingError != ForwarderError.None)
            {
                // The feature carries the exception behind the failure and may be absent, hence
                // the null-conditional.
                var errorFeature = httpContext.Features.Get<IForwarderErrorFeature>();
                logger.LogError(errorFeature?.Exception, "{HttpMethod} {RequestPath} request could not be forwarded", originalRequest.Method, originalRequest.Path);
            }
        }
    }
}
