using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Rest;
using Microsoft.Rest.Serialization;
using Newtonsoft.Json;
using WelsaRio.Api.JobService.Models;

namespace WelsaRio.Api.JobService
{
    /// <summary>
    /// Client for the job service REST API. Each operation sends one request to BaseUri plus the
    /// operation path, and throws HttpOperationException for a status code it does not expect.
    /// </summary>
    public partial class JobService : ServiceClient<JobService>, IJobService
    {
        private static readonly HttpStatusCode[] Ok = { HttpStatusCode.OK };
        private static readonly HttpStatusCode[] OkOrCreated = { HttpStatusCode.OK, HttpStatusCode.Created };
        private static readonly HttpStatusCode[] OkOrNoContent = { HttpStatusCode.OK, HttpStatusCode.NoContent };
        private static readonly HttpStatusCode[] OkOrAccepted = { HttpStatusCode.OK, HttpStatusCode.Accepted, HttpStatusCode.NoContent };

        /// <summary>
        /// The base URI of the service. Only scheme, host and port are expected here, because the
        /// operation paths are absolute below it.
        /// </summary>
        public Uri BaseUri { get; set; }

        public JsonSerializerSettings SerializationSettings { get; private set; }

        public JsonSerializerSettings DeserializationSettings { get; private set; }

        public JobService(params DelegatingHandler[] handlers) : base(handlers)
        {
            Initialize();
        }

        private void Initialize()
        {
            BaseUri = new Uri("http://localhost");
            SerializationSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                ContractResolver = new ReadOnlyJsonContractResolver(),
                Converters = new List<JsonConverter> { new Iso8601TimeSpanConverter() }
            };
            DeserializationSettings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                ContractResolver = new ReadOnlyJsonContractResolver(),
                Converters = new List<JsonConverter> { new Iso8601TimeSpanConverter() }
            };
            // Job properties are polymorphic: "kind" carries the JsonObject name of the subtype.
            SerializationSettings.Converters.Add(new PolymorphicSerializeJsonConverter<BaseJobProperties>("kind"));
            DeserializationSettings.Converters.Add(new PolymorphicDeserializeJsonConverter<BaseJobProperties>("kind"));
        }

        public async Task<HttpOperationResponse> SendSpoolerStatusWithHttpMessagesAsync(Guid spoolerId, SpoolerStatus body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(body, nameof(body)).Validate();
            return await SendAsync(new HttpOperationResponse(), HttpMethod.Put, $"spoolers/{Path(spoolerId)}/status", null, Json(body), customHeaders, OkOrNoContent, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The body is the live response stream; it stays open until the caller disposes it.
        /// </summary>
        public async Task<HttpOperationResponse<Stream>> RetrieveUpdateWithHttpMessagesAsync(Guid spoolerId, string version, string platform, string platformArchitecture = default(string), Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(version, nameof(version));
            Required(platform, nameof(platform));
            var query = new[] { Query("version", version), Query("platform", platform), Query("platformArchitecture", platformArchitecture) };
            var result = await SendAsync(new HttpOperationResponse<Stream>(), HttpMethod.Get, $"spoolers/{Path(spoolerId)}/update", query, null, customHeaders, Ok, cancellationToken).ConfigureAwait(false);
            result.Body = await result.Response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            return result;
        }

        public async Task<HttpOperationResponse> SendCommandForSpoolerWithHttpMessagesAsync(Guid spoolerId, Command body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(body, nameof(body));
            return await SendAsync(new HttpOperationResponse(), HttpMethod.Post, $"spoolers/{Path(spoolerId)}/commands", null, Json(body), customHeaders, OkOrAccepted, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse<IList<JobTicket>>> RetrieveJobsWithHttpMessagesAsync(string userName, long? terminalId = default(long?), string folder = default(string), int? page = default(int?), int? limit = default(int?), Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(userName, nameof(userName));
            var query = new[] { Query("userName", userName), Query("terminalId", terminalId), Query("folder", folder), Query("page", page), Query("limit", limit) };
            return await SendAsync<IList<JobTicket>>(HttpMethod.Get, "jobs", query, null, customHeaders, Ok, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse<JobTicket, CreateJobHeaders>> CreateJobWithHttpMessagesAsync(JobTicket body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(body, nameof(body)).Validate();
            return await SendAsync<JobTicket, CreateJobHeaders>(HttpMethod.Post, "jobs", null, Json(body), customHeaders, OkOrCreated, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse<DeletionResult>> DeleteJobsWithHttpMessagesAsync(DeleteRequest body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(body, nameof(body));
            return await SendAsync<DeletionResult>(HttpMethod.Delete, "jobs", null, Json(body), customHeaders, Ok, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse<JobTicket>> RetrieveJobWithHttpMessagesAsync(Guid jobId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendAsync<JobTicket>(HttpMethod.Get, $"jobs/{Path(jobId)}", null, null, customHeaders, Ok, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse> DeleteJobWithHttpMessagesAsync(Guid jobId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendAsync(new HttpOperationResponse(), HttpMethod.Delete, $"jobs/{Path(jobId)}", null, null, customHeaders, OkOrNoContent, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse<JobTicket>> UpdateJobWithHttpMessagesAsync(Guid jobId, JobTicketPatch body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(body, nameof(body));
            return await SendAsync<JobTicket>(HttpMethod.Patch, $"jobs/{Path(jobId)}", null, Json(body), customHeaders, Ok, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The image is sent as the raw body, with the image type as its Content-Type. The stream
        /// stays owned by the caller.
        /// </summary>
        public async Task<HttpOperationResponse> SendJobPreviewWithHttpMessagesAsync(Guid jobId, Stream image, PreviewImageType previewImageContentType, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(image, nameof(image));
            var content = new StreamContent(image);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(previewImageContentType.ToSerializedValue());
            return await SendAsync(new HttpOperationResponse(), HttpMethod.Put, $"jobs/{Path(jobId)}/preview", null, content, customHeaders, OkOrNoContent, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse<PrintSession, CreatePrintSessionHeaders>> CreatePrintSessionWithHttpMessagesAsync(PrintRequest body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(body, nameof(body)).Validate();
            return await SendAsync<PrintSession, CreatePrintSessionHeaders>(HttpMethod.Post, "print-session", null, Json(body), customHeaders, OkOrCreated, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse> UpdatePrintSessionWithHttpMessagesAsync(Guid printSessionId, PrintSession body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(body, nameof(body)).Validate();
            return await SendAsync(new HttpOperationResponse(), HttpMethod.Patch, $"print-session/{Path(printSessionId)}", null, Json(body), customHeaders, OkOrNoContent, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse> JobForUserExistsWithHttpMessagesAsync(string userId, Guid jobId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(userId, nameof(userId));
            return await SendAsync(new HttpOperationResponse(), HttpMethod.Get, $"users/{Path(userId)}/jobs/{Path(jobId)}", null, null, customHeaders, OkOrNoContent, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse<IList<RecentDevice>>> GetRecentDevicesForUserWithHttpMessagesAsync(string username, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(username, nameof(username));
            return await SendAsync<IList<RecentDevice>>(HttpMethod.Get, $"users/{Path(username)}/recent-devices", null, null, customHeaders, Ok, cancellationToken).ConfigureAwait(false);
        }

        public Task<HttpOperationResponse<IList<RecentDevice>>> GetRecentDevicesAsync(string username, CancellationToken cancellationToken = default(CancellationToken))
        {
            return GetRecentDevicesForUserWithHttpMessagesAsync(username, null, cancellationToken);
        }

        public async Task<HttpOperationResponse> PingWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendAsync(new HttpOperationResponse(), HttpMethod.Get, "ping", null, null, customHeaders, OkOrNoContent, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse<Health>> RetrieveHealthWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendAsync<Health>(HttpMethod.Get, "health", null, null, customHeaders, Ok, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse<IList<DirectQueue>, RetrieveDirectQueuesHeaders>> RetrieveDirectQueuesWithHttpMessagesAsync(int? page = default(int?), int? limit = default(int?), string substring = default(string), Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await SendAsync<IList<DirectQueue>, RetrieveDirectQueuesHeaders>(HttpMethod.Get, "direct-queues", PageQuery(page, limit, substring), null, customHeaders, Ok, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse<IList<DirectQueue>, RetrieveUsersDirectQueuesHeaders>> RetrieveUsersDirectQueuesWithHttpMessagesAsync(string username, int? page = default(int?), int? limit = default(int?), string substring = default(string), Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(username, nameof(username));
            return await SendAsync<IList<DirectQueue>, RetrieveUsersDirectQueuesHeaders>(HttpMethod.Get, $"users/{Path(username)}/direct-queues", PageQuery(page, limit, substring), null, customHeaders, Ok, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse<IList<DirectQueue>, RetrieveDeployedDirectQueuesHeaders>> RetrieveDeployedDirectQueuesWithHttpMessagesAsync(string username, int? page = default(int?), int? limit = default(int?), string substring = default(string), Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(username, nameof(username));
            return await SendAsync<IList<DirectQueue>, RetrieveDeployedDirectQueuesHeaders>(HttpMethod.Get, $"users/{Path(username)}/deployed-direct-queues", PageQuery(page, limit, substring), null, customHeaders, Ok, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse> StoreDeployedDirectQueueWithHttpMessagesAsync(string username, string queueName, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(username, nameof(username));
            Required(queueName, nameof(queueName));
            return await SendAsync(new HttpOperationResponse(), HttpMethod.Put, $"users/{Path(username)}/deployed-direct-queues/{Path(queueName)}", null, null, customHeaders, OkOrCreated, cancellationToken).ConfigureAwait(false);
        }

        public async Task<HttpOperationResponse> DeleteDeployedDirectQueueWithHttpMessagesAsync(string username, string queueName, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Required(username, nameof(username));
            Required(queueName, nameof(queueName));
            return await SendAsync(new HttpOperationResponse(), HttpMethod.Delete, $"users/{Path(username)}/deployed-direct-queues/{Path(queueName)}", null, null, customHeaders, OkOrNoContent, cancellationToken).ConfigureAwait(false);
        }

        private async Task<HttpOperationResponse<TBody>> SendAsync<TBody>(HttpMethod method, string path, string[] query, HttpContent content, Dictionary<string, List<string>> customHeaders, HttpStatusCode[] expected, CancellationToken cancellationToken)
        {
            var result = await SendAsync(new HttpOperationResponse<TBody>(), method, path, query, content, customHeaders, expected, cancellationToken).ConfigureAwait(false);
            result.Body = await ReadBodyAsync<TBody>(result).ConfigureAwait(false);
            return result;
        }

        private async Task<HttpOperationResponse<TBody, THeaders>> SendAsync<TBody, THeaders>(HttpMethod method, string path, string[] query, HttpContent content, Dictionary<string, List<string>> customHeaders, HttpStatusCode[] expected, CancellationToken cancellationToken)
        {
            var result = await SendAsync(new HttpOperationResponse<TBody, THeaders>(), method, path, query, content, customHeaders, expected, cancellationToken).ConfigureAwait(false);
            result.Body = await ReadBodyAsync<TBody>(result).ConfigureAwait(false);
            try
            {
                result.Headers = result.Response.GetHeadersAsJson().ToObject<THeaders>(JsonSerializer.Create(DeserializationSettings));
            }
            catch (JsonException ex)
            {
                result.Dispose();
                throw new SerializationException("Unable to deserialize the headers.", result.Response.Headers.ToString(), ex);
            }
            return result;
        }

        /// <summary>
        /// Builds the request, sends it and checks the status code. For a stream result only the
        /// headers are awaited, so the caller reads the body live.
        /// </summary>
        private async Task<TResult> SendAsync<TResult>(TResult result, HttpMethod method, string path, string[] query, HttpContent content, Dictionary<string, List<string>> customHeaders, HttpStatusCode[] expected, CancellationToken cancellationToken)
            where TResult : HttpOperationResponse
        {
            var url = BaseUri.AbsoluteUri.TrimEnd('/') + "/" + path;
            var parameters = query?.Where(parameter => parameter != null).ToList();
            if (parameters?.Count > 0)
            {
                url += "?" + string.Join("&", parameters);
            }

            var request = new HttpRequestMessage(method, new Uri(url)) { Content = content };
            if (customHeaders != null)
            {
                foreach (var header in customHeaders)
                {
                    request.Headers.Remove(header.Key);
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
            var completion = result is HttpOperationResponse<Stream> ? HttpCompletionOption.ResponseHeadersRead : HttpCompletionOption.ResponseContentRead;
            var response = await HttpClient.SendAsync(request, completion, cancellationToken).ConfigureAwait(false);
            if (!expected.Contains(response.StatusCode))
            {
                var ex = new HttpOperationException($"Operation returned an invalid status code '{response.StatusCode}'");
                var requestContent = content is StringContent ? await content.ReadAsStringAsync().ConfigureAwait(false) : null;
                var responseContent = response.Content != null ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : string.Empty;
                ex.Request = new HttpRequestMessageWrapper(request, requestContent);
                ex.Response = new HttpResponseMessageWrapper(response, responseContent);
                request.Dispose();
                response.Dispose();
                throw ex;
            }

            result.Request = request;
            result.Response = response;
            return result;
        }

        private async Task<TBody> ReadBodyAsync<TBody>(HttpOperationResponse result)
        {
            var responseContent = await result.Response.Content.ReadAsStringAsync().ConfigureAwait(false);
            try
            {
                return SafeJsonConvert.DeserializeObject<TBody>(responseContent, DeserializationSettings);
            }
            catch (JsonException ex)
            {
                result.Dispose();
                throw new SerializationException("Unable to deserialize the response.", responseContent, ex);
            }
        }

        private StringContent Json(object body)
        {
            return new StringContent(SafeJsonConvert.SerializeObject(body, SerializationSettings), Encoding.UTF8, "application/json");
        }

        private string[] PageQuery(int? page, int? limit, string substring)
        {
            return new[] { Query("page", page), Query("limit", limit), Query("substring", substring) };
        }

        /// <summary>
        /// A query parameter, or null when the value is null so that it is left out.
        /// </summary>
        private string Query(string name, object value)
        {
            return value == null ? null : name + "=" + Path(value);
        }

        private string Path(object value)
        {
            var text = value as string ?? SafeJsonConvert.SerializeObject(value, SerializationSettings).Trim('"');
            return Uri.EscapeDataString(text);
        }

        private static T Required<T>(T value, string name) where T : class
        {
            if (value == null)
            {
                throw new ValidationException(ValidationRules.CannotBeNull, name);
            }
            return value;
        }
    }
}
