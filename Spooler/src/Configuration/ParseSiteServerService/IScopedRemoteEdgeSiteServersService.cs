/*
 * Offers the same operations as IRemoteEdgeSiteServersService, except that retrieval takes no
 * access token.
 */
using Spooler.Options;

namespace Spooler.Configuration.ParseSiteServerService
{
    public interface IScopedRemoteEdgeSiteServersService
    {
        Task<ICollection<SiteServer>> RetrieveEdgeSiteServers();
        void PersistRemoteEdgeSiteServers(ICollection<SiteServer> siteServers);
    }
}
