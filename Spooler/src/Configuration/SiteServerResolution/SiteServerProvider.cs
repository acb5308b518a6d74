/*
 * Keeps track of the site server currently in use, choosing it lazily on the first Retrieve and
 * again on InvalidateCurrent. When manual selection is disabled, the injected selector picks from
 * all configured servers. When it is enabled, the configured alias is used, or the first server's
 * alias if none is set, and the choice is persisted to the local file through ILocalOptions. It
 * also reports whether the current server's host resolves to this machine, caching the answer per
 * host string.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Spooler.Configuration.SiteServerResolution.Selectors;
using Spooler.Options;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Spooler.Configuration.SiteServerResolution
{
    public sealed class SiteServerProvider : ISiteServerProvider
    {
        private readonly ILocalOptions localOptions;
        private readonly ILogger<SiteServerProvider> logger;
        private readonly IOptionsModifiedMonitor<SiteServerOptions> siteServerOptionsMonitor;
        private readonly ISiteServerSelector siteServerSelector;

        /// <summary>
        /// Null until the first selection completes.
        /// </summary>
        private SiteServer currentSiteServer;
        private readonly ConcurrentDictionary<string, bool> serverIsLocalhostCache = new ConcurrentDictionary<string, bool>();

        public SiteServerProvider(ISiteServerSelector siteServerSelector, IOptionsModifiedMonitor<SiteServerOptions> siteServerOptionsMonitor, ILocalOptions localOptions, ILogger<SiteServerProvider> logger)
        {
            this.siteServerSelector = siteServerSelector;
            this.siteServerOptionsMonitor = siteServerOptionsMonitor;
            this.localOptions = localOptions;
            this.logger = logger;
        }

        public async Task<SiteServer> Retrieve()
        {
            if(currentSiteServer == null)
            {
                await SelectNewSiteServer();
            }

            return currentSiteServer;
        }

        public Task InvalidateCurrent()
        {
            return SelectNewSiteServer();
        }

        /// <summary>
        /// Requires exactly one configured server with this alias: Single throws
        /// InvalidOperationException on zero or several matches, and that is rethrown as
        /// CannotSelectGivenSiteServerException. The current server is changed before the local
        /// file is reloaded and saved, so if saving fails the new server stays selected.
        /// </summary>
        public void SelectNewSiteServer(string siteServerAlias)
        {
            try
            {
                var selectedSiteServer = siteServerOptionsMonitor.CurrentValue.AnySiteServers.Single(a => a.Alias == siteServerAlias);

                currentSiteServer = selectedSiteServer;
                var local = localOptions.GetLocalOptions();
                local.SiteServerOptions.SelectedSiteServerAlias = siteServerAlias;
                local.SaveLocalOptions();
            }
            catch (InvalidOperationException e)
            {
                logger.LogError("Selected alias {alias} does not exist in local.json or is there multiple times", siteServerAlias);

                throw new CannotSelectGivenSiteServerException(siteServerAlias, e);
            }
        }

        public async Task<bool> IsCurrentSiteServerOnLocalhost()
        {
            var siteServer = await Retrieve();

            // The cache key is the host string, so a host name and its IP address are cached
            // separately; DNS is queried once per key.
            if (!serverIsLocalhostCache.ContainsKey(siteServer.Host))
            {
                serverIsLocalhostCache[siteServer.Host] = IsLocalIpAddress(siteServer.Host);
            }
            
            return serverIsLocalhostCache[siteServer.Host];
        }

        public ICollection<SiteServer> GetAllSiteServersBecauseIKnowWhatImDoing()
        {
            return siteServerOptionsMonitor.CurrentValue.AnySiteServers;
        }

        private async Task SelectNewSiteServer()
        {
            var local = localOptions.GetLocalOptions();
            // Example: with manual selection off and servers A and B, the selector might choose B,
            // and B's alias is set on the loaded local options. This branch does not call
            // SaveLocalOptions, so the file keeps the alias it already held.
            if (!siteServerOptionsMonitor.CurrentValue.EnableManualSiteServerSelection)
            {
                currentSiteServer = await siteServerSelector.Select(siteServerOptionsMonitor.CurrentValue.AnySiteServers);
                local.SiteServerOptions.SelectedSiteServerAlias = currentSiteServer.Alias;
            }
            else
            {
                // With manual selection on, an empty alias falls back to the first configured
                // server, and First throws if there are no servers. The overload saves the chosen
                // alias itself; the lines that follow then set the configured alias on the options
                // loaded at the start and save again.
                SelectNewSiteServer(string.IsNullOrWhiteSpace(siteServerOptionsMonitor.CurrentValue.SelectedSiteServerAlias) ? siteServerOptionsMonitor.CurrentValue.AnySiteServers.First().Alias : siteServerOptionsMonitor.CurrentValue.SelectedSiteServerAlias);
                
                local.SiteServerOptions.SelectedSiteServerAlias = siteServerOptionsMonitor.CurrentValue.SelectedSiteServerAlias;
                local.SaveLocalOptions();
            }

            logger.LogInformation("New site server {@SiteServer} has been selected", currentSiteServer);
        }

        /// <summary>
        /// Returns true when any resolved address is a loopback address or one of this machine's
        /// own addresses. A DNS failure or any other exception yields false.
        /// </summary>
        private static bool IsLocalIpAddress(string host)
        {
            try
            {
                var hostIPs = Dns.GetHostAddresses(host);

                if (hostIPs.Any(IPAddress.IsLoopback))
                {
                    return true;
                }

                // get hostname IP addresses
                var localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                if (hostIPs.Any(ip => localIPs.Contains(ip)))
                {
                    return true;
                }
            }
            catch
            {
                // reaching this is not negative
            }

            return false;
        }
    }
}
