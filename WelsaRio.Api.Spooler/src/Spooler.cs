using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Rest;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using WelsaRio.Api.Spooler.Models;

namespace WelsaRio.Api.Spooler
{
	/// <summary>
	/// Client of the spooler API. URLs are relative to the HttpClient's BaseAddress. A status
	/// outside 2xx throws Microsoft.Rest.HttpOperationException.
	/// </summary>
	public partial class Spooler : ISpooler
	{
		// Job properties carry their subtype in "kind", as the spooler's own API reads and writes them.
		private static readonly JsonSerializerSettings SerializationSettings = new JsonSerializerSettings
		{
			Converters = { new Microsoft.Rest.Serialization.PolymorphicSerializeJsonConverter<BaseJobProperties>("kind") },
		};

		private static readonly JsonSerializerSettings DeserializationSettings = new JsonSerializerSettings
		{
			Converters = { new Microsoft.Rest.Serialization.PolymorphicDeserializeJsonConverter<BaseJobProperties>("kind") },
		};

		// The spooler reads the finishingOptions form field only with every option present, so
		// null options are written too.
		private static readonly JsonSerializerSettings FormFieldSettings = new JsonSerializerSettings { ContractResolver = new NullIncludingContractResolver() };

		private readonly HttpClient httpClient;
		private readonly string accessToken;

		public Spooler(HttpClient httpClient) : this(httpClient, null)
		{
		}

		private Spooler(HttpClient httpClient, string accessToken)
		{
			this.httpClient = httpClient;
			this.accessToken = accessToken;
		}

		/// <summary>
		/// The desktop client whose deployed print queues the queue operations address.
		/// </summary>
		public string ClientId { get; set; }

		/// <summary>
		/// A client on the same HttpClient that sends "Authorization: Bearer accessToken" with
		/// every request; this instance is left as it is.
		/// </summary>
		public ISpooler WithToken(string accessToken) => new Spooler(httpClient, accessToken) { ClientId = ClientId };

		public Task SendAccessTokenAsync(AccessToken body) => SendAccessTokenAsync(body, CancellationToken.None);

		public Task SendAccessTokenAsync(AccessToken body, CancellationToken cancellationToken)
			=> SendAsync(HttpMethod.Post, "access-tokens", Json(body), cancellationToken);

		public Task<PrintJobMetadata> SendJobAsync(FileParameter jobData, FinishingOptions finishingOptions)
			=> SendJobAsync(jobData, finishingOptions, CancellationToken.None);

		public Task<PrintJobMetadata> SendJobAsync(FileParameter jobData, FinishingOptions finishingOptions, CancellationToken cancellationToken)
		{
			var content = new MultipartFormDataContent();
			if (jobData != null)
			{
				var file = new StreamContent(jobData.Data);
				file.Headers.ContentType = MediaTypeHeaderValue.Parse(jobData.ContentType ?? "application/octet-stream");
				content.Add(file, "jobData", jobData.FileName ?? "jobData");
			}

			if (finishingOptions != null)
			{
				content.Add(new StringContent(JsonConvert.SerializeObject(finishingOptions, FormFieldSettings)), "finishingOptions");
			}

			return SendAsync<PrintJobMetadata>(HttpMethod.Post, "jobs/data", content, cancellationToken);
		}

		public Task<ICollection<Guid>> CheckJobDataAvailabilityAsync(IEnumerable<Guid> body)
			=> CheckJobDataAvailabilityAsync(body, CancellationToken.None);

		public Task<ICollection<Guid>> CheckJobDataAvailabilityAsync(IEnumerable<Guid> body, CancellationToken cancellationToken)
			=> SendAsync<ICollection<Guid>>(HttpMethod.Post, "jobs/data/availability", Json(body), cancellationToken);

		public Task<FileResponse> GetPrintJobDataAsync(Guid jobId, string singleUseToken, Vendor? vendor, string authorization, string deviceAuthorization)
			=> GetPrintJobDataAsync(jobId, singleUseToken, vendor, authorization, deviceAuthorization, CancellationToken.None);

		public async Task<FileResponse> GetPrintJobDataAsync(Guid jobId, string singleUseToken, Vendor? vendor, string authorization, string deviceAuthorization, CancellationToken cancellationToken)
		{
			var query = new List<string>();
			if (singleUseToken != null)
			{
				query.Add("singleUseToken=" + Uri.EscapeDataString(singleUseToken));
			}

			if (vendor != null)
			{
				query.Add("vendor=" + Uri.EscapeDataString(vendor.Value.ToString()));
			}

			var url = $"jobs/{jobId}/data" + (query.Count > 0 ? "?" + string.Join("&", query) : "");
			var response = await SendCoreAsync(HttpMethod.Get, url, null, cancellationToken, ("Authorization", authorization), ("DeviceAuthorization", deviceAuthorization)).ConfigureAwait(false);
			var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => h.Value);
			return new FileResponse((int)response.StatusCode, headers, await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false), response);
		}

		public Task SendPrintJobDataAsync(Guid jobId, Stream body) => SendPrintJobDataAsync(jobId, body, CancellationToken.None);

		public Task SendPrintJobDataAsync(Guid jobId, Stream body, CancellationToken cancellationToken)
		{
			var content = new StreamContent(body);
			content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
			return SendAsync(HttpMethod.Post, $"jobs/{jobId}/data", content, cancellationToken);
		}

		public Task<JobDataSingleUseToken> GetTemporaryTokenForJobDataAsync(Guid jobId, string authorization, string deviceAuthorization)
			=> GetTemporaryTokenForJobDataAsync(jobId, authorization, deviceAuthorization, CancellationToken.None);

		public Task<JobDataSingleUseToken> GetTemporaryTokenForJobDataAsync(Guid jobId, string authorization, string deviceAuthorization, CancellationToken cancellationToken)
			=> SendAsync<JobDataSingleUseToken>(HttpMethod.Get, $"jobs/{jobId}/data/single-use-token", null, cancellationToken, ("Authorization", authorization), ("DeviceAuthorization", deviceAuthorization));

		public Task SendPrintJobMetadataAsync(Guid jobId, PrintJobMetadata body) => SendPrintJobMetadataAsync(jobId, body, CancellationToken.None);

		public Task SendPrintJobMetadataAsync(Guid jobId, PrintJobMetadata body, CancellationToken cancellationToken)
			=> SendAsync(HttpMethod.Post, $"jobs/{jobId}/metadata", Json(body), cancellationToken);

		public Task<Response> GetConfigurationAsync() => GetConfigurationAsync(CancellationToken.None);

		public Task<Response> GetConfigurationAsync(CancellationToken cancellationToken)
			=> SendAsync<Response>(HttpMethod.Get, "configuration", null, cancellationToken);

		public Task SelectSiteServerAsync(SiteServerBody body) => SelectSiteServerAsync(body, CancellationToken.None);

		public Task SelectSiteServerAsync(SiteServerBody body, CancellationToken cancellationToken)
			=> SendAsync(HttpMethod.Put, "configuration/site-server", Json(body), cancellationToken);

		public Task RefreshRemoteEdgeSiteServersAsync(string authorization) => RefreshRemoteEdgeSiteServersAsync(authorization, CancellationToken.None);

		public Task RefreshRemoteEdgeSiteServersAsync(string authorization, CancellationToken cancellationToken)
			=> SendAsync(HttpMethod.Put, "configuration/remote-edge-site-servers", null, cancellationToken, ("Authorization", authorization));

		public Task<SpoolerInformation> GetSpoolerInformationAsync() => GetSpoolerInformationAsync(CancellationToken.None);

		public Task<SpoolerInformation> GetSpoolerInformationAsync(CancellationToken cancellationToken)
			=> SendAsync<SpoolerInformation>(HttpMethod.Get, "spooler/info", null, cancellationToken);

		public Task GetLivenessAsync() => GetLivenessAsync(CancellationToken.None);

		public Task GetLivenessAsync(CancellationToken cancellationToken)
			=> SendAsync(HttpMethod.Get, "health/liveness", null, cancellationToken);

		public Task GetReadinessAsync() => GetReadinessAsync(CancellationToken.None);

		public Task GetReadinessAsync(CancellationToken cancellationToken)
			=> SendAsync(HttpMethod.Get, "health/readiness", null, cancellationToken);

		public Task DeployPrintQueueAsync(string username, DeployedPrintQueue body) => DeployPrintQueueAsync(username, body, CancellationToken.None);

		public Task DeployPrintQueueAsync(string username, DeployedPrintQueue body, CancellationToken cancellationToken)
			=> SendAsync(HttpMethod.Post, QueuesPath(username), Json(body), cancellationToken);

		public Task<ICollection<DeployedPrintQueue>> GetDeployedPrintQueuesAsync(string username)
			=> GetDeployedPrintQueuesAsync(username, CancellationToken.None);

		public Task<ICollection<DeployedPrintQueue>> GetDeployedPrintQueuesAsync(string username, CancellationToken cancellationToken)
			=> SendAsync<ICollection<DeployedPrintQueue>>(HttpMethod.Get, QueuesPath(username), null, cancellationToken);

		public Task DeleteDeployedPrintQueueAsync(string queueName, string username)
			=> DeleteDeployedPrintQueueAsync(queueName, username, CancellationToken.None);

		public Task DeleteDeployedPrintQueueAsync(string queueName, string username, CancellationToken cancellationToken)
			=> SendAsync(HttpMethod.Delete, QueuesPath(username) + "/" + Uri.EscapeDataString(queueName), null, cancellationToken);

		public Task<ICollection<Device>> GetEmergencyDevicesAsync() => GetEmergencyDevicesAsync(CancellationToken.None);

		public Task<ICollection<Device>> GetEmergencyDevicesAsync(CancellationToken cancellationToken)
			=> SendAsync<ICollection<Device>>(HttpMethod.Get, "emergency-print/devices", null, cancellationToken);

		public Task ReleaseJobAsync(Guid jobId, long deviceId) => ReleaseJobAsync(jobId, deviceId, CancellationToken.None);

		public Task ReleaseJobAsync(Guid jobId, long deviceId, CancellationToken cancellationToken)
			=> SendAsync(HttpMethod.Post, $"emergency-print/devices/{deviceId}/jobs/{jobId}/print-session", null, cancellationToken);

		public Task DeleteJobAsync(Guid jobId) => DeleteJobAsync(jobId, CancellationToken.None);

		public Task DeleteJobAsync(Guid jobId, CancellationToken cancellationToken)
			=> SendAsync(HttpMethod.Delete, $"emergency-print/jobs/{jobId}", null, cancellationToken);

		private string QueuesPath(string username)
			=> $"clients/{Uri.EscapeDataString(ClientId ?? "")}/users/{Uri.EscapeDataString(username)}/deployed-print-queues";

		private static HttpContent Json(object body)
			=> new StringContent(JsonConvert.SerializeObject(body, SerializationSettings), Encoding.UTF8, "application/json");

		private async Task SendAsync(HttpMethod method, string url, HttpContent content, CancellationToken cancellationToken, params (string Name, string Value)[] headers)
		{
			using var response = await SendCoreAsync(method, url, content, cancellationToken, headers).ConfigureAwait(false);
		}

		private async Task<T> SendAsync<T>(HttpMethod method, string url, HttpContent content, CancellationToken cancellationToken, params (string Name, string Value)[] headers)
		{
			using var response = await SendCoreAsync(method, url, content, cancellationToken, headers).ConfigureAwait(false);
			var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
			return JsonConvert.DeserializeObject<T>(body, DeserializationSettings);
		}

		private async Task<HttpResponseMessage> SendCoreAsync(HttpMethod method, string url, HttpContent content, CancellationToken cancellationToken, params (string Name, string Value)[] headers)
		{
			using var request = new HttpRequestMessage(method, new Uri(url, UriKind.Relative)) { Content = content };
			if (accessToken != null)
			{
				request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
			}

			foreach (var (name, value) in headers.Where(h => h.Value != null))
			{
				request.Headers.Remove(name);
				request.Headers.TryAddWithoutValidation(name, value);
			}

			var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
			if (response.IsSuccessStatusCode)
			{
				return response;
			}

			using (response)
			{
				var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
				throw new HttpOperationException($"Operation returned an invalid status code '{response.StatusCode}'")
				{
					Request = new HttpRequestMessageWrapper(request, null),
					Response = new HttpResponseMessageWrapper(response, body),
					Body = body,
				};
			}
		}
	}

	internal sealed class NullIncludingContractResolver : DefaultContractResolver
	{
		protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
		{
			var property = base.CreateProperty(member, memberSerialization);
			property.NullValueHandling = NullValueHandling.Include;
			return property;
		}
	}

	public class FileParameter
	{
		public FileParameter(Stream data, string fileName = null, string contentType = null)
		{
			Data = data;
			FileName = fileName;
			ContentType = contentType;
		}

		public Stream Data { get; }

		public string FileName { get; }

		public string ContentType { get; }
	}

	/// <summary>
	/// A downloaded body; disposing it closes the stream and the response behind it.
	/// </summary>
	public class FileResponse : IDisposable
	{
		private readonly IDisposable response;

		public FileResponse(int statusCode, IReadOnlyDictionary<string, IEnumerable<string>> headers, Stream stream, IDisposable response)
		{
			StatusCode = statusCode;
			Headers = headers;
			Stream = stream;
			this.response = response;
		}

		public int StatusCode { get; }

		public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; }

		public Stream Stream { get; }

		public void Dispose()
		{
			Stream.Dispose();
			response?.Dispose();
		}
	}
}
