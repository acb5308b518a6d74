/*
 * Picks one site server from the candidates, or returns null.
 */
using Spooler.Options;

namespace Spooler.Configuration.SiteServerResolution.Selectors
{
    public interface ISiteServerSelector
    {
        Task<SiteServer?> Select(IEnumerable<SiteServer> siteServers);
    }
}
