using Microsoft.AspNetCore.Http.Connections;
using Newtonsoft.Json;

namespace Spooler.Options;

/// <summary>
/// Options record for site server connection and discovery. AnySiteServers derives its result from
/// the collections below, so changing them changes which servers are used.
/// </summary>
public sealed record SiteServerOptions
{
    /// <summary>
    /// Disables certificate validation for the site server's job service. Used for
    /// development purposes if working with HTTPS and a self-signed certificate.
    /// </summary>
    /// <remarks>
    /// Set to false for production environments.
    /// </remarks>
    public bool DisableCertificateValidation { get; set; }

    /// <summary>
    /// Current WelsaRio Server hostname.
    /// </summary>
    public string? SelectedSiteServerAlias { get; set; }

    /// <summary>
    /// Determines if manual site server selection is enabled.
    /// </summary>
    public bool EnableManualSiteServerSelection { get; set; }

    /// <summary>
    /// The list of predefined WelsaRio Servers.
    /// </summary>
    public ICollection<SiteServer> SiteServers { get; } = ClearOnFirstAddList<SiteServer>.Create(new SiteServer
        { Host = "localhost", JobServicePort = 5000 });

    /// <summary>
    /// The list of WelsaRio Servers to load.
    /// </summary>
    public ICollection<SiteServerSource> SiteServerSources { get; } = new List<SiteServerSource>();

    /// <summary>
    /// The list of WelsaRio Servers discovered after service startup.
    /// </summary>
    public ICollection<SiteServer> DiscoveredSiteServers { get; } = new List<SiteServer>();

    /// <summary>
    /// URL to the remote edge site server configuration.
    /// The URL can have a query parameter to indicate the query parameters to be used for SRVLOOKUP,
    /// e.g. "?name={0}". The <paramref name="name"/> will be replaced by the lookup name
    /// and <paramref name="location" /> will be replaced by the discovery location (tags parameter). 
    /// </summary>
    public string? RemoteEdgeSiteServerConfigUrl { get; set; }

    /// <summary>
    /// The list of site servers discovered using JOBSERVICE on the configured site servers.
    /// </summary>
    public ICollection<SiteServer> SiteServersFromJobService { get; } = new List<SiteServer>();

    /// <summary>
    /// The list of site servers discovered from SRVLOOKUP.
    /// </summary>
    public ICollection<SiteServer> RemoteEdgeSiteServers { get; set; } = new List<SiteServer>();

    /// <summary>
    /// The time chosen to wait before trying to reconnect to the Server.
    /// </summary>
    public TimeSpan ConnectionRetryInterval { get; set; } = TimeSpan.FromSeconds(5);

    /// <summary>
    /// The time chosen to allow for Server's reply.
    /// </summary>
    public TimeSpan ServerConnectionTimeout { get; set; } = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Persistent TransportType
    /// </summary>
    public HttpTransportType PersistentTransportType { get; set; } =
        HttpTransportType.WebSockets | HttpTransportType.ServerSentEvents | HttpTransportType.LongPolling;

    /// <summary>
    /// KeepAliveInterval
    /// </summary>
    public TimeSpan KeepAliveInterval { get; set; } = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Determines the total number of attempts to load the configuration from WelsaRio Servers.
    /// </summary>
    public int MaxConfigurationLoadRetries { get; set; } = 3;

    public SiteServerSelectionStrategy SiteServerSelectionStrategy { get; set; }

    /// <summary>
    /// Returns the site servers to be used for discovery.
    /// </summary>
    [JsonIgnore]
    public ICollection<SiteServer> AnySiteServers
    {
        get
        {
            // Servers discovered at startup replace the configured SiteServers as the local base.
            // A null or empty discovered list falls back to SiteServers.
            ICollection<SiteServer> baseCollection = this.DiscoveredSiteServers?.Count > 0
                ? DiscoveredSiteServers
                : SiteServers;
            // Sources are added in a fixed order: job service, then local, then remote edge.
            // Reordering these blocks changes the order of the merged result.
            var merge = new SiteServerMerge();

            // JOB SERVICE - Site servers discovered using WelsaRio Servers in the main bucket
            if (SiteServerSources.Contains(SiteServerSource.JobService))
            {
                // Added only when the JobService source is listed. An empty SiteServerSources list
                // adds nothing here or below.
                merge.Add(SiteServersFromJobService);
            }

            // NORMAL - Site servers defined in the configuration file
            if (SiteServerSources.Contains(SiteServerSource.Local))
            {
                // The local source contributes the base collection chosen above, not always
                // SiteServers.
                merge.Add(baseCollection);
            }

            // SRV LOOKUP - Site servers provided by SRVLOOKUP
            if (SiteServerSources.Contains(SiteServerSource.RESSC))
            {
                // RemoteEdgeSiteServers has a public setter, so the instance read here may have
                // been replaced after construction.
                merge.Add(RemoteEdgeSiteServers);
            }

            // When no source is enabled or every enabled source is empty, the base collection is
            // returned. The result is therefore never the empty merge.
            return merge.IsEmpty() ? baseCollection : merge;
        }
    }
}
