/*
 * Adapter that takes the Authorization header from the current HTTP request and passes it to the
 * remote service, so callers inside a request need no token of their own; persisting is passed
 * through unchanged.
 */
using Spooler.Options;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Spooler.Configuration.ParseSiteServerService;

public class ScopedRemoteEdgeSiteServersService : IScopedRemoteEdgeSiteServersService
{
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly IRemoteEdgeSiteServersService remoteEdgeSiteServerService;

    public ScopedRemoteEdgeSiteServersService(
        IRemoteEdgeSiteServersService remoteEdgeSiteServerService,
        IHttpContextAccessor httpContextAccessor)
    {
        this.remoteEdgeSiteServerService = remoteEdgeSiteServerService;
        this.httpContextAccessor = httpContextAccessor;
    }

    public Task<ICollection<SiteServer>> RetrieveEdgeSiteServers()
    {
        return remoteEdgeSiteServerService.RetrieveEdgeSiteServers(GetAccessTokenFromContext());
    }
    
    public void PersistRemoteEdgeSiteServers(ICollection<SiteServer> siteServers)
    {
        remoteEdgeSiteServerService.PersistRemoteEdgeSiteServers(siteServers);
    }

    private string GetAccessTokenFromContext()
    {
        // An absent header gives an empty StringValues, not null, so the null branch is taken only
        // when there is no current HttpContext, for example outside a request.
        StringValues? authorization = httpContextAccessor.HttpContext?.Request.Headers.Authorization;
        if (!authorization.HasValue)
        {
            return null;
        }

        // The StringValues is converted implicitly to string, which becomes the header value sent
        // on by RetrieveEdgeSiteServers.
        return authorization.GetValueOrDefault();
    }
}
