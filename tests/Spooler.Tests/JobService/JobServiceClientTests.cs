using System.Net;
using System.Net.Http;
using System.Text;
using Microsoft.Rest;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;
using Xunit;

namespace Spooler.Tests.JobService;

public class JobServiceClientTests
{
    /// <summary>
    /// Joined as the spooler's JobServiceClient does it: the generated client with the HttpClient
    /// it is handed.
    /// </summary>
    private sealed class Client : WelsaRio.Api.JobService.JobService
    {
        public Client(HttpClient httpClient) : base()
        {
            HttpClient = httpClient;
        }
    }

    private sealed class Server : HttpMessageHandler
    {
        private readonly Func<HttpResponseMessage> respond;
        public HttpRequestMessage Request;
        public string RequestBody;

        public Server(Func<HttpResponseMessage> respond) => this.respond = respond;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Request = request;
            RequestBody = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            return respond();
        }
    }

    private static JobTicket Ticket() => new(Guid.NewGuid(), Guid.NewGuid(), "report.pdf", "alice", "secure", 42, "10.0.0.7", new JobProperties(new List<JobLanguage>(), copies: 2));

    [Fact]
    public async Task CreateJob_posts_the_ticket_and_reads_the_created_ticket_and_location()
    {
        var ticket = Ticket();
        var server = new Server(() => new HttpResponseMessage(HttpStatusCode.Created)
        {
            Content = new StringContent("{\"jobId\":\"" + ticket.JobId + "\",\"jobTitle\":\"report.pdf\",\"properties\":{\"kind\":\"JobProperties3D\",\"printDurationInMins\":5}}", Encoding.UTF8, "application/json"),
            Headers = { Location = new Uri("http://localhost/jobs/" + ticket.JobId) },
        });
        using var client = new Client(new HttpClient(server));

        var result = await client.CreateJobWithHttpMessagesAsync(ticket, new Dictionary<string, List<string>> { ["Authorization"] = new() { "Bearer token-1" } });

        Assert.Equal(HttpMethod.Post, server.Request.Method);
        Assert.Equal("http://localhost/jobs", server.Request.RequestUri.ToString());
        Assert.Equal("Bearer token-1", server.Request.Headers.Authorization.ToString());
        Assert.Equal("application/json", server.Request.Content.Headers.ContentType.MediaType);
        var sent = JObject.Parse(server.RequestBody);
        Assert.Equal("alice", (string)sent["owner"]);
        Assert.Equal("JobProperties", (string)sent["properties"]["kind"]);
        Assert.Equal(2, (int)sent["properties"]["copies"]);
        Assert.Equal(ticket.JobId, result.Body.JobId);
        Assert.Equal(5, Assert.IsType<JobProperties3D>(result.Body.Properties).PrintDurationInMins);
        Assert.Equal("http://localhost/jobs/" + ticket.JobId, result.Headers.Location);
    }

    [Fact]
    public async Task An_unexpected_status_throws_with_the_response()
    {
        var server = new Server(() => new HttpResponseMessage(HttpStatusCode.Unauthorized) { Content = new StringContent("denied") });
        using var client = new Client(new HttpClient(server));

        var e = await Assert.ThrowsAsync<HttpOperationException>(() => client.CreateJobAsync(Ticket()));

        Assert.Equal(HttpStatusCode.Unauthorized, e.Response.StatusCode);
        Assert.Equal("denied", e.Response.Content);
    }

    [Fact]
    public async Task RetrieveUpdate_returns_the_package_stream()
    {
        var package = new byte[] { 0x50, 0x4b, 3, 4, 9 };
        var server = new Server(() => new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(package) });
        using var client = new Client(new HttpClient(server));
        var spoolerId = Guid.NewGuid();

        await using var stream = await client.RetrieveUpdateAsync(spoolerId, "2.1.0", "Linux", "X64");
        var downloaded = new MemoryStream();
        await stream.CopyToAsync(downloaded);

        Assert.Equal(HttpMethod.Get, server.Request.Method);
        Assert.Equal($"/spoolers/{spoolerId}/update?version=2.1.0&platform=Linux&platformArchitecture=X64", server.Request.RequestUri.PathAndQuery);
        Assert.Equal(package, downloaded.ToArray());
    }

    [Fact]
    public void ExtendedPolymorphicConverter_falls_back_to_the_default_type_without_a_kind()
    {
        var settings = new JsonSerializerSettings { Converters = { new ExtendedPolymorphicConverter<BaseJobProperties, JobProperties>("kind") } };

        var plain = JsonConvert.DeserializeObject<JobTicket>("{\"properties\":{\"copies\":3}}", settings);
        var printed3D = JsonConvert.DeserializeObject<JobTicket>("{\"properties\":{\"kind\":\"JobProperties3D\",\"printDurationInMins\":7}}", settings);
        var written = JObject.Parse(JsonConvert.SerializeObject(plain, settings));

        Assert.Equal(3, Assert.IsType<JobProperties>(plain.Properties).Copies);
        Assert.Equal(7, Assert.IsType<JobProperties3D>(printed3D.Properties).PrintDurationInMins);
        Assert.Equal("JobProperties", (string)written["properties"]["kind"]);
    }
}
