/*
 * Hands out site server base addresses built from SiteServerOptions in the second-stage
 * configuration, either one at a time in round-robin order through RetrieveNext or all at once
 * through RetrieveAll. The options are read again on every access, so a reloaded configuration
 * takes effect on the next call. currentIndex carries the rotation position from one call to the
 * next.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Spooler.Options;

namespace Spooler.Configuration.Remote;

public class ConfigurationFileAddressProvider : IBaseAddressProvider
{
    private readonly IConfiguration secondStageConfig;
    private int currentIndex;

    public ConfigurationFileAddressProvider(IConfiguration secondStageConfig) => this.secondStageConfig = secondStageConfig;

    private SiteServerOptions SiteServerOptions => secondStageConfig.GetOrDefault<SiteServerOptions>();

    public bool DisableCertificateValidation => SiteServerOptions.DisableCertificateValidation;
    public int MaxConfigurationLoadRetries => SiteServerOptions.MaxConfigurationLoadRetries;

    public string RetrieveNext()
    {
        var siteServer = SiteServerOptions.AnySiteServers.ElementAt(currentIndex);

        // Advances and wraps the position: with three servers, index 2 returns the third server
        // and sets the index back to 0. With no servers, ElementAt above throws before this line
        // runs.
        currentIndex = ++currentIndex % SiteServerOptions.AnySiteServers.Count;

        // Invariant formatting keeps the port digits free of culture-specific separators.
        return FormattableString.Invariant($"{siteServer.Scheme}://{siteServer.Host}:{siteServer.JobServicePort}");
    }

    public System.Collections.Generic.IEnumerable<string> RetrieveAll() =>
        SiteServerOptions.AnySiteServers.Select(siteServer => FormattableString.Invariant($"{siteServer.Scheme}://{siteServer.Host}:{siteServer.JobServicePort}"));
}
