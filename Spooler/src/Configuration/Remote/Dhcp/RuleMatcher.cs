/*
 * Evaluates the ordered DHCP discovery filter rules. The first matching rule decides the outcome:
 * Allow keeps the item, and any other action drops it. When no rule matches, the item is kept.
 * PreFilterInterface decides whether a local address is queried at all, and FilterResult decides
 * whether a returned site server address is kept.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Spooler.Options;

namespace Spooler.Configuration.Remote.Dhcp;

public static class RuleMatcher
{
	public static (bool, DhcpDiscoveryFilterRule?) PreFilterInterface(this IEnumerable<DhcpDiscoveryFilterRule> rules, NetworkInterface nic, IPAddress nicAddress)
	{
		return rules.EvaluateRules(delegate(DhcpDiscoveryFilterRule rule)
		{
			// A rule with no DHCP-server or site-server criteria decides for the interface alone.
			// A rule that has such criteria counts here only if it is an Allow rule, so a deny
			// aimed at results never stops the query that its check depends on.
			if (MatchesOnlyInterface(rule) && MatchInterface(rule, nic, nicAddress))
			{
				return true;
			}
			return rule.Action == DhcpDiscoveryFilterRuleAction.Allow && MatchInterface(rule, nic, nicAddress);
		});
	}

	public static (bool, DhcpDiscoveryFilterRule?) FilterResult(this IEnumerable<DhcpDiscoveryFilterRule> rules, NetworkInterface nic, IPAddress nicAddress, IPAddress dhcpServerAddress, IPAddress siteServerAddress)
	{
		return rules.EvaluateRules((DhcpDiscoveryFilterRule rule) => MatchInterface(rule, nic, nicAddress) && MatchResult(rule, dhcpServerAddress, siteServerAddress));
	}

	public static (bool, DhcpDiscoveryFilterRule?) EvaluateRules(this IEnumerable<DhcpDiscoveryFilterRule> rules, Func<DhcpDiscoveryFilterRule, bool> matcher)
	{
		// First match wins. For example, with [Deny interface "eth1", Allow all], eth1 gives
		// (false, Deny rule), while eth0 skips the Deny, hits Allow all, and gives (true, Allow
		// rule). With no match the result is (true, null).
		return rules.Where(matcher).Select((DhcpDiscoveryFilterRule rule) => (action: rule.Action == DhcpDiscoveryFilterRuleAction.Allow, rule)).DefaultIfEmpty(defaultValue: (action: true, rule: null)).First();
	}

	internal static bool MatchResult(DhcpDiscoveryFilterRule rule, IPAddress dhcpServerAddress, IPAddress siteServerAddress)
	{
		// A null criterion matches any address.
		return (rule.MatchDhcpServerAddress == null || MatchAddress(rule.MatchDhcpServerAddress, dhcpServerAddress)) && (rule.MatchSiteServerAddress == null || MatchAddress(rule.MatchSiteServerAddress, siteServerAddress));
	}

	internal static bool MatchesOnlyInterface(DhcpDiscoveryFilterRule rule)
	{
		return MatchesEverything(rule.MatchDhcpServerAddress) && MatchesEverything(rule.MatchSiteServerAddress);
	}

	internal static bool MatchInterface(DhcpDiscoveryFilterRule rule, NetworkInterface nic, IPAddress ipAddress)
	{
		return (rule.MatchInterfaceName == null || rule.MatchInterfaceName == nic.Name) && (rule.MatchInterfaceAddress == null || MatchAddress(rule.MatchInterfaceAddress, ipAddress));
	}

	internal static bool MatchesEverything(DhcpDiscoveryFilterRuleAddress rule)
	{
		return rule.Address == null && rule.AddressFrom == null && rule.AddressTo == null;
	}

	internal static bool MatchAddress(DhcpDiscoveryFilterRuleAddress rule, IPAddress address)
	{
		bool equalsAddress = rule.Address != null && rule.Address.Equals(address);
		bool inRange = false;
		if (rule.AddressFrom != null || rule.AddressTo != null)
		{
			bool atOrAboveFrom = rule.AddressFrom == null || CompareIpAddress(rule.AddressFrom, address) <= 0;
			bool atOrBelowTo = rule.AddressTo == null || CompareIpAddress(address, rule.AddressTo) <= 0;
			inRange = atOrAboveFrom && atOrBelowTo;
		}
		// A criterion with no address and no range matches everything. Otherwise an exact match or
		// a range match is enough.
		return MatchesEverything(rule) || equalsAddress || inRange;
	}

	internal static int CompareIpAddress(IPAddress a, IPAddress b)
	{
		if (a.AddressFamily != b.AddressFamily)
		{
			throw new ArgumentException($"Comparing addresses of different families ({a} is {a.AddressFamily}, {b} is {b.AddressFamily}) makes no sense");
		}
		return a.GetAddressBytes().Zip(b.GetAddressBytes(), (byte aByte, byte bByte) => aByte - bByte).FirstOrDefault((int diff) => diff != 0);
	}
}
