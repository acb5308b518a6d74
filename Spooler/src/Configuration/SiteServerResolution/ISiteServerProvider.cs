/*
 * Returns the current site server or null, lets it be invalidated or replaced by alias, checks
 * whether it runs on localhost, and lists all site servers.
 */
using Spooler.Options;

namespace Spooler.Configuration.SiteServerResolution
{
    public interface ISiteServerProvider
    {
        Task<SiteServer?> Retrieve();
        Task InvalidateCurrent();
        Task<bool> IsCurrentSiteServerOnLocalhost();
        void SelectNewSiteServer(string siteServerAlias);

        ICollection<SiteServer> GetAllSiteServersBecauseIKnowWhatImDoing();
    }
}
