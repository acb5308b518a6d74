/*
 * Turns site servers found through DHCP discovery into configuration keys. Load reads
 * DhcpDiscoveryOptions from the injected configuration. When discovery is enabled, it replaces
 * Data with entries under SiteServerOptions:DiscoveredSiteServers, three per server.
 * DiscoverSiteServers runs discovery through a Polly retry policy that treats an empty result as a
 * failure. Loading is repeated in two cases: when the discovery service's Watch token fires, and
 * when the load-failed notifier invokes Reload. Reload then reports whether any keys were
 * produced.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Polly;
using Spooler.Options;

namespace Spooler.Configuration.Remote.Dhcp;

public class DhcpDiscoveryConfigurationProvider : ConfigurationProvider
{
    private readonly IConfiguration configuration;
    private readonly ILogger<DhcpDiscoveryConfigurationProvider> logger;
    private readonly ISiteServerDiscoveryService siteServerDiscoveryService;

    public DhcpDiscoveryConfigurationProvider(
        ISiteServerDiscoveryService siteServerDiscoveryService,
        IConfiguration configuration,
        ILogger<DhcpDiscoveryConfigurationProvider> logger,
        IConfigurationLoadFailedNotifier configurationLoadFailedNotifier)
    {
        this.configuration = configuration;
        this.logger = logger;
        this.siteServerDiscoveryService = siteServerDiscoveryService;

        // When a configuration load fails elsewhere, the notifier calls Reload to rerun discovery,
        // and the bool it returns says whether anything was found.
        configurationLoadFailedNotifier.RegisterCallbackForNotifications(Reload);
        // OnChange calls Watch again after each firing to get a fresh token, so every signalled
        // change runs Load and then OnReload.
        ChangeToken.OnChange(
            this.siteServerDiscoveryService.Watch,
            self =>
            {
                logger.LogInformation("Forcing site server discovery because of a possible change in discoverable site server");
                self.Load();
                self.OnReload();
            },
            this);
    }

    private bool Reload()
    {
        logger.LogInformation("Configuration load failed. Retrying the DHCP discovery again.");
        Load();
        OnReload();
        // Each discovered server adds three keys, so this is true exactly when at least one server
        // was found in the latest enabled load.
        return Data.Count > 0;
    }

    public override void Load()
    {
        // Options are read on every Load, so a change to Enabled takes effect on the next reload.
        var dhcpDiscoveryOptions = configuration.GetOrDefault<DhcpDiscoveryOptions>();

        // Returning here leaves Data as the previous Load left it.
        if (!dhcpDiscoveryOptions.Enabled)
        {
            logger.LogInformation("DHCP discovery disabled");
            return;
        }

        // A fresh dictionary drops the keys of servers that have disappeared. For example, with
        // two servers before and one now, only the index 0 keys remain.
        Data = new Dictionary<string, string>();

        var siteServers = DiscoverSiteServers();

        RemoveAllDiscoveredSiteServersConfiguration();
        // Servers are numbered from 0 in list order, after duplicates have been removed.
        foreach (var (siteServer, idx) in siteServers.Select((siteServer, idx) => (siteServer, idx)))
        {
            AddSiteServerConfiguration(idx, nameof(SiteServer.Scheme), siteServer.Scheme);
            AddSiteServerConfiguration(idx, nameof(SiteServer.Host), siteServer.Host);
            AddSiteServerConfiguration(idx, nameof(SiteServer.JobServicePort), siteServer.JobServicePort.ToString());
        }

        logger.LogInformation("Following site servers have been added to the configuration: {@SiteServers}", siteServers);
        return;

        void RemoveAllDiscoveredSiteServersConfiguration()
        {
            Data.Remove($"{nameof(SiteServerOptions)}:{nameof(SiteServerOptions.DiscoveredSiteServers)}");
        }

        void AddSiteServerConfiguration(int siteServerNumber, string configurationName, string configurationValue)
        {
            // This produces keys such as SiteServerOptions:DiscoveredSiteServers:0:Host. The
            // numeric segment is how the configuration binder addresses collection elements.
            Data[$"{nameof(SiteServerOptions)}:{nameof(SiteServerOptions.DiscoveredSiteServers)}:{siteServerNumber}:{configurationName}"] =
                configurationValue;
        }
    }

    private ICollection<SiteServer> DiscoverSiteServers()
    {
        var dhcpDiscoveryOptions = configuration.GetOrDefault<DhcpDiscoveryOptions>();
        // An empty list counts as a failure, with the same RediscoveryDelay before each retry. For
        // example, 3 retries give up to 4 discovery calls. Once the retries are used up, the last
        // list is returned even if it is empty. Exceptions are not handled by this policy.
        return Policy
            .HandleResult<List<SiteServer>>(siteServers => !siteServers.Any())
            .WaitAndRetry(
                dhcpDiscoveryOptions.MaxDiscoveryRetries,
                retryAttempt =>
                {
                    logger.LogWarning(
                        "Could not discover any site servers, will wait {RediscoveryDelay} before rediscovery",
                        dhcpDiscoveryOptions.RediscoveryDelay);
                    return dhcpDiscoveryOptions.RediscoveryDelay;
                })
            .Execute(() => siteServerDiscoveryService.Discover().GetAwaiter().GetResult().Distinct().ToList())
            ?? Enumerable.Empty<SiteServer>().ToList();
    }
}
