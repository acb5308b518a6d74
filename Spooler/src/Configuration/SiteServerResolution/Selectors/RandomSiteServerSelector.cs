/*
 * Picks a site server at random, leaving out the one it returned on the previous call, so that
 * with two or more servers consecutive calls differ. A list with a single server returns that
 * server directly and does not update the remembered one.
 */
using Microsoft.Extensions.Logging;
using Spooler.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Spooler.Configuration.SiteServerResolution.Selectors
{
    internal class RandomSiteServerSelector : ISiteServerSelector
    {
        private readonly ILogger<RandomSiteServerSelector> logger;

        private SiteServer lastSiteServer;

        public RandomSiteServerSelector(ILogger<RandomSiteServerSelector> logger)
        {
            this.logger = logger;
        }

        public Task<SiteServer> Select(IEnumerable<SiteServer> siteServers)
        {
            var siteServersEnumerated = siteServers.ToList();

            if (siteServersEnumerated.Count == 1)
            {
                return Task.FromResult(siteServersEnumerated.First());
            }

            // Before the first pick lastSiteServer is null, so nothing is excluded. Except also
            // collapses entries that are equal under SiteServer's equality.
            var withoutLastSiteServer = siteServersEnumerated.Except(new[] { lastSiteServer }).ToList();

            // With an empty list the count is 0, Next(0, 0) returns 0, and ElementAtOrDefault
            // yields null.
            var siteServer = withoutLastSiteServer.ElementAtOrDefault(GetRandomIndex(withoutLastSiteServer.Count));

            logger.LogInformation("Selected random site server {@SiteServer}", siteServer);

            lastSiteServer = siteServer;

            return Task.FromResult(siteServer);
        }

        private static int GetRandomIndex(int siteServerCount)
        {
            if (siteServerCount == 1)
                return 0;

            // Example: three candidates give an index from 0 to 2, because Next excludes its upper
            // bound.
            var randomGenerator = new Random();
            return randomGenerator.Next(0, siteServerCount);
        }
    }
}
