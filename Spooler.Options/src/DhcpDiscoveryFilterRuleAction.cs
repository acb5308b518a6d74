/*
 * The action a DHCP discovery filter rule takes: allow or deny.
 */
using System.ComponentModel.DataAnnotations;

namespace Spooler.Options;

public enum DhcpDiscoveryFilterRuleAction
{
    Allow,
    Deny
}
