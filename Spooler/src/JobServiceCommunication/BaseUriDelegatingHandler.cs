/*
 * Rewrites each outgoing request so it targets the site server the provider currently picks,
 * swapping only scheme, host and port of the original URI before passing the request down the
 * handler chain. The provider is asked on every request, so a change of chosen server applies to
 * the next call.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Spooler.Configuration.SiteServerResolution;
using Spooler.Options;

namespace Spooler.JobServiceCommunication
{
    /// <summary>
    /// Gets URI of chosen site server and sets it as a base URI of the request.
    /// </summary>
    internal class BaseUriDelegatingHandler : DelegatingHandler
    {
        private readonly ISiteServerProvider siteServerProvider;

        public BaseUriDelegatingHandler(ISiteServerProvider siteServerProvider)
        {
            this.siteServerProvider = siteServerProvider;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var originalUri = request.RequestUri;
            var siteServer = await siteServerProvider.Retrieve();
            request.RequestUri = ReplaceHost(originalUri, siteServer);
            return await base.SendAsync(request, cancellationToken);
        }

        private static System.Uri ReplaceHost(System.Uri? originalUri, SiteServer newSiteServer)
        {
            return new System.UriBuilder(originalUri!)
            {
                Scheme = newSiteServer.Scheme,
                Host = newSiteServer.Host,
                Port = newSiteServer.JobServicePort
            }.Uri;
        }
    }
}
