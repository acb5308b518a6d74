/*
 * Builds the DHCP discovery configuration provider for a configuration builder. It wires a new
 * DhcpClient, Network and DhcpSiteServerDiscoveryService with loggers from the factory.
 * DhcpDiscoveryOptions come from the configuration passed to the constructor, not from the
 * builder.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Spooler.Options;

namespace Spooler.Configuration.Remote.Dhcp;

public class DhcpDiscoveryConfigurationSource : IConfigurationSource
{
    private readonly IConfiguration configuration;
    private readonly IConfigurationLoadFailedNotifier configurationLoadFailedNotifier;
    private readonly ILoggerFactory loggerFactory;

    public DhcpDiscoveryConfigurationSource(
        IConfiguration configuration,
        ILoggerFactory loggerFactory,
        IConfigurationLoadFailedNotifier configurationLoadFailedNotifier)
    {
        this.configuration = configuration;
        this.loggerFactory = loggerFactory;
        this.configurationLoadFailedNotifier = configurationLoadFailedNotifier;
    }

    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        // Every Build call creates its own client, network and discovery service, so no two
        // providers share them.
        var dhcpClient = new DhcpClient(loggerFactory.CreateLogger<DhcpClient>());
        var network = new Network();
        // The discovery service gets the options as read once here, while the provider re-reads
        // them on each Load.
        return new DhcpDiscoveryConfigurationProvider(new DhcpSiteServerDiscoveryService(dhcpClient, network, configuration.GetOrDefault<DhcpDiscoveryOptions>(), loggerFactory.CreateLogger<DhcpSiteServerDiscoveryService>()), configuration, loggerFactory.CreateLogger<DhcpDiscoveryConfigurationProvider>(), configurationLoadFailedNotifier);
    }
}
