/*
 * Retrieves edge site servers remotely with a supplied access token, and persists a collection of
 * site servers.
 */
using Spooler.Options;

namespace Spooler.Configuration.ParseSiteServerService
{
    public interface IRemoteEdgeSiteServersService
    {
        Task<ICollection<SiteServer>> RetrieveEdgeSiteServers(string accessToken);
        void PersistRemoteEdgeSiteServers(ICollection<SiteServer> siteServers);
    }
}
