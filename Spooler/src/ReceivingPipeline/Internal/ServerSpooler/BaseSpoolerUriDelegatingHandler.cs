/*
 * Rewrites the scheme, host and port of every outgoing request to those of the current site server
 * before passing it on. The path and query are kept, so callers may use any base address.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Spooler.Configuration.SiteServerResolution;
using Spooler.Options;

namespace Spooler.ReceivingPipeline.Internal.ServerSpooler;

internal class BaseSpoolerUriDelegatingHandler : DelegatingHandler
{
    private readonly ISiteServerProvider siteServerProvider;

    public BaseSpoolerUriDelegatingHandler(ISiteServerProvider siteServerProvider)
    {
        this.siteServerProvider = siteServerProvider;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var originalUri = request.RequestUri;

        // The site server is fetched again on each request, so a change takes effect on the next
        // call without rebuilding the client.
        var siteServer = await siteServerProvider.Retrieve();
        request.RequestUri = ReplaceHost(originalUri!, siteServer);

        return await base.SendAsync(request, cancellationToken);
    }

    private static Uri ReplaceHost(Uri originalUri, SiteServer newSiteServer)
    {
        var uriBuilder = new UriBuilder(originalUri)
        {
            Scheme = newSiteServer.Scheme, Host = newSiteServer.Host, Port = newSiteServer.ServerSpoolerPort,
        };

        return uriBuilder.Uri;
    }
}
