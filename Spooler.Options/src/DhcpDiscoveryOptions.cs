using System;
using System.Collections.Generic;

namespace Spooler.Options;

/// <summary>
/// Options related to BRDF search (DHCP for LDM and CSR for HFLDM).
/// </summary>
public record DhcpDiscoveryOptions
{
    public bool Enabled { get; set; }

    /// <summary>
    /// Specifies timeout of discovery one try.
    /// </summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Specifies maximum number of retries.
    /// </summary>
    public int MaxNumRetries { get; set; } = 4;

    /// <summary>
    /// Specifies StepOutTime of discovery.
    /// </summary>
    public TimeSpan RetryBackoff { get; set; } = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Specifies time to a new server search when device is offline.
    /// </summary>
    public TimeSpan RediscoveryDelay { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// This is a separate setting from MaxNumRetries.
    /// </summary>
    public int MaxDiscoveryRetries { get; set; } = 3;

    /// <summary>
    /// The collection is get-only, so binding adds rules to this list and never replaces it.
    /// </summary>
    public ICollection<DhcpDiscoveryFilterRule> FilterRules { get; } = new List<DhcpDiscoveryFilterRule>();
}
