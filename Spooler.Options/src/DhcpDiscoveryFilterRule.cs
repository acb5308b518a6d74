/*
 * Describes a named DHCP discovery filter rule: what to match on the interface, the DHCP server
 * and the site server, and the Action to take.
 */
using System;
using System.Net;

namespace Spooler.Options;

public record DhcpDiscoveryFilterRule
{
    public string Name { get; set; }

    public string MatchInterfaceName { get; set; }

    /// <summary>
    /// Each address holder starts as an empty instance rather than null, though its own addresses
    /// start null.
    /// </summary>
    public DhcpDiscoveryFilterRuleAddress MatchInterfaceAddress { get; set; } = new DhcpDiscoveryFilterRuleAddress();

    public DhcpDiscoveryFilterRuleAddress MatchDhcpServerAddress { get; set; } = new DhcpDiscoveryFilterRuleAddress();

    public DhcpDiscoveryFilterRuleAddress MatchSiteServerAddress { get; set; } = new DhcpDiscoveryFilterRuleAddress();

    public DhcpDiscoveryFilterRuleAction Action { get; set; }
}

public record DhcpDiscoveryFilterRuleAddress
{
    public IPAddress Address { get; set; }

    public IPAddress AddressFrom { get; set; }

    public IPAddress AddressTo { get; set; }
}
