/*
 * Cycles through the site servers in list order. It starts at a randomly chosen index on the first
 * call and remembers the next index between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Spooler.Options;

namespace Spooler.Configuration.SiteServerResolution.Selectors
{
    internal class RoundRobinSiteServerSelector : ISiteServerSelector
    {
        private readonly ILogger<RoundRobinSiteServerSelector> logger;

        public RoundRobinSiteServerSelector(ILogger<RoundRobinSiteServerSelector> logger)
        {
            this.logger = logger;
            UpcomingSiteServerIndex = null;
        }

        private int? UpcomingSiteServerIndex { get; set; }

        public Task<SiteServer> Select(IEnumerable<SiteServer> siteServers)
        {
            var siteServersEnumerated = siteServers.ToList();
            // On the first call the start index is Next(count - 1), which ranges from 0 to count -
            // 2, so with two or more servers the last one is never the start. The modulo keeps a
            // stored index in range if the list has shrunk. Example: with 3 servers and a stored
            // index of 5, server 2 is used and 0 is stored for the next call.
            var currentIndex = (UpcomingSiteServerIndex ?? (UpcomingSiteServerIndex = (new Random().Next(siteServersEnumerated.Count - 1)))) % siteServersEnumerated.Count;
            UpcomingSiteServerIndex = (UpcomingSiteServerIndex + 1) % siteServersEnumerated.Count;

            var siteServer = siteServersEnumerated.ElementAtOrDefault(currentIndex.Value);

            logger.LogInformation("Selected next site server {@SiteServer} from the list", siteServer);

            return Task.FromResult(siteServer);
        }
    }
}
