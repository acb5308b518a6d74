/*
 * Endpoint that holds no fixed address and builds the hub URI from the current site server each
 * time GetUri is called.
 */
using System.Net;
using Spooler.Configuration.SiteServerResolution;

namespace Spooler.JobServiceCommunication.Commands;

public class MultiUriEndPoint : EndPoint
{
    private readonly ISiteServerProvider siteServerProvider;
    private const string commandsHubName = "spoolershub";
    
    public MultiUriEndPoint(ISiteServerProvider siteServerProvider)
    {
        this.siteServerProvider = siteServerProvider;
    }

    public async Task<Uri> GetUri()
    {   
        var siteServer = await siteServerProvider.Retrieve();
        return new Uri($"{siteServer.Scheme}://{siteServer.Host}:{siteServer.JobServiceCommandsPort}/{commandsHubName}");
    }
}
