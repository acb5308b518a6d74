/*
 * Fetches the list of edge site servers from a remote HTTP service, maps each returned device to a
 * SiteServer, and can write a given list to a cached JSON file. RetrieveEdgeSiteServers reads the
 * base URL from the options monitor on every call, so changes to the options apply to the next
 * request. It forwards the caller's authorization value unchanged and turns any non-success status
 * into a ResscCommunicationException. PersistRemoteEdgeSiteServers is independent of retrieval and
 * overwrites the cache file with whatever list it is handed.
 */
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Options;
using Spooler.Options;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Abstractions;

namespace Spooler.Configuration.ParseSiteServerService;

public class RemoteEdgeSiteServersService : IRemoteEdgeSiteServersService
{
	private const string EdgeDevicesEndpoint = "api/device-service/edge-devices";
	private readonly IFileSystem fileSystem;
	private readonly HttpClient httpClient;
	private readonly IOptionsModifiedMonitor<SiteServerOptions> siteServerOptionsMonitor;

	public RemoteEdgeSiteServersService(
		IOptionsModifiedMonitor<SiteServerOptions> siteServerOptionsMonitor,
		HttpClient httpClient,
		IHttpContextAccessor httpContextAccessor,
		IFileSystem fileSystem)
	{
		this.siteServerOptionsMonitor = siteServerOptionsMonitor;
		this.httpClient = httpClient;
		this.fileSystem = fileSystem;
	}

	public async Task<ICollection<SiteServer>> RetrieveEdgeSiteServers(string authorizationHeader)
	{
		using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(siteServerOptionsMonitor.CurrentValue.RemoteEdgeSiteServerConfigUrl), EdgeDevicesEndpoint));
		request.Headers.Add(HeaderNames.Authorization, authorizationHeader);
		using var response = await httpClient.SendAsync(request);
		// The body is read before the status check so that an error response's text can go into
		// the exception message.
		var responseBody = await response.Content.ReadAsStringAsync();
		if (!response.IsSuccessStatusCode)
		{
			throw new ResscCommunicationException(response.StatusCode, responseBody);
		}
		return ConvertToSiteServerList(responseBody);
	}
    
	public void PersistRemoteEdgeSiteServers(ICollection<SiteServer> siteServers)
	{
		var jObject = new JObject
		{
			["SiteServerOptions"] = new JObject()
		};
		// The list ends up under SiteServerOptions → RemoteEdgeSiteServers, and the whole file is
		// replaced on each call.
		jObject["SiteServerOptions"]["RemoteEdgeSiteServers"] = JToken.FromObject(siteServers);
		fileSystem.File.WriteAllText(ConfigurationPaths.CachedRessc, jObject.ToString());
	}

	private ICollection<SiteServer> ConvertToSiteServerList(string unparsedSiteServers)
	{
		List<SiteServerDTO> list = JsonConvert.DeserializeObject<List<SiteServerDTO>>(unparsedSiteServers);
		// A body of JSON "null" deserializes to null, and that null is returned as is rather than
		// as an empty list.
		if (list == null)
		{
			return null;
		}
		return list.Select(delegate(SiteServerDTO siteServerDTO)
		{
			SiteServer siteServer = new SiteServer();
			// Only the device address and name are copied. Each DTO's Properties is dereferenced
			// directly, so every entry must carry it.
			siteServer.Host = siteServerDTO.Properties.DeviceAddress;
			siteServer.Alias = siteServerDTO.Properties.DeviceName;
			return siteServer;
		}).ToList();
	}
}
