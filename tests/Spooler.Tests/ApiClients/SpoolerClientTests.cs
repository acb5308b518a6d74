using System.Net;
using System.Text;
using Microsoft.Rest;
using Newtonsoft.Json;
using WelsaRio.Api.JobService;
using WelsaRio.Api.Spooler;
using WelsaRio.Api.Spooler.Models;
using Xunit;
using BaseJobProperties = WelsaRio.Api.Spooler.Models.BaseJobProperties;
using JobProperties = WelsaRio.Api.Spooler.Models.JobProperties;
using SpoolerClient = WelsaRio.Api.Spooler.Spooler;

namespace Spooler.Tests.ApiClients;

public class SpoolerClientTests
{
    /// <summary>
    /// Serves POST jobs/{id}/data and jobs/{id}/metadata the way JobsController does: data first
    /// (201), metadata only for stored data (201, else 404).
    /// </summary>
    private sealed class FakeServerSpooler : IDisposable
    {
        // The converter the spooler host adds to its MVC JSON settings.
        private static readonly JsonSerializerSettings HostSettings = new()
        {
            Converters = { new ExtendedPolymorphicConverter<BaseJobProperties, JobProperties>("kind") },
        };

        public readonly Dictionary<string, byte[]> Data = new();
        public readonly Dictionary<string, PrintJobMetadata> Metadata = new();
        public readonly List<string> Authorizations = new();
        private readonly LoopbackListener listener;

        public FakeServerSpooler() => listener = new LoopbackListener(Handle);

        public HttpClient Client() => new() { BaseAddress = new Uri(listener.Url.TrimEnd('/')) };

        private (int, byte[]) Handle(HttpListenerRequest request, byte[] body)
        {
            Authorizations.Add(request.Headers["Authorization"]);
            var parts = request.Url!.AbsolutePath.Trim('/').Split('/');
            if (request.HttpMethod != "POST" || parts.Length != 3 || parts[0] != "jobs") return (404, null);
            switch (parts[2])
            {
                case "data" when !Data.ContainsKey(parts[1]):
                    Data[parts[1]] = body;
                    return (201, null);
                case "metadata" when Data.ContainsKey(parts[1]):
                    Metadata[parts[1]] = JsonConvert.DeserializeObject<PrintJobMetadata>(Encoding.UTF8.GetString(body), HostSettings);
                    return (201, null);
                default:
                    return (parts[2] == "metadata" ? 404 : 400, null);
            }
        }

        public void Dispose() => listener.Dispose();
    }

    [Fact]
    public async Task SendsJobDataThenMetadataWithTheTokenToTheJobsRoutes()
    {
        using var server = new FakeServerSpooler();
        var spooler = new SpoolerClient(server.Client()).WithToken("abc");
        var jobId = Guid.NewGuid();

        await spooler.SendPrintJobDataAsync(jobId, new MemoryStream(new byte[] { 1, 2, 3 }), CancellationToken.None);
        await spooler.SendPrintJobMetadataAsync(jobId, new PrintJobMetadata
        {
            JobId = jobId,
            JobTitle = "report",
            Properties = new JobProperties3D { PrintDurationInMins = 42 },
        }, CancellationToken.None);

        Assert.Equal(new byte[] { 1, 2, 3 }, server.Data[jobId.ToString()]);
        var metadata = server.Metadata[jobId.ToString()];
        Assert.Equal("report", metadata.JobTitle);
        Assert.Equal(42, Assert.IsType<JobProperties3D>(metadata.Properties).PrintDurationInMins);
        Assert.All(server.Authorizations, a => Assert.Equal("Bearer abc", a));
    }

    [Fact]
    public async Task MetadataWithoutDataThrowsHttpOperationExceptionWithTheStatus()
    {
        using var server = new FakeServerSpooler();
        var spooler = new SpoolerClient(server.Client());

        var e = await Assert.ThrowsAsync<HttpOperationException>(() =>
            spooler.SendPrintJobMetadataAsync(Guid.NewGuid(), new PrintJobMetadata { Properties = new JobProperties3D() }, CancellationToken.None));

        Assert.Equal(HttpStatusCode.NotFound, e.Response.StatusCode);
        Assert.Null(server.Authorizations.Single());
    }

    private sealed class CapturingHandler(Func<HttpRequestMessage, Task<HttpResponseMessage>> respond) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) => respond(request);
    }

    [Fact]
    public async Task SendJobPostsTheFileAndFinishingOptionsAsTheJobsDataFormReads()
    {
        FinishingOptions received = null;
        string fileName = null, contentType = null;
        var handler = new CapturingHandler(async request =>
        {
            Assert.Equal("http://spooler/jobs/data", request.RequestUri!.ToString());
            foreach (var part in (MultipartFormDataContent)request.Content!)
            {
                if (part.Headers.ContentDisposition!.Name == "jobData")
                {
                    fileName = part.Headers.ContentDisposition.FileName;
                    contentType = part.Headers.ContentType!.MediaType;
                }
                else
                {
                    // As the spooler's JsonModelBinder binds the field.
                    received = JsonConvert.DeserializeObject<FinishingOptions>(await part.ReadAsStringAsync());
                }
            }
            return new HttpResponseMessage(HttpStatusCode.Created) { Content = new StringContent("{\"jobTitle\":\"a.pdf\"}") };
        });
        var spooler = new SpoolerClient(new HttpClient(handler) { BaseAddress = new Uri("http://spooler") });

        var metadata = await spooler.SendJobAsync(new FileParameter(new MemoryStream(new byte[] { 1 }), "a.pdf", "application/job-3d"),
            new FinishingOptions { CopiesCount = 3 });

        Assert.Equal(("a.pdf", "application/job-3d"), (fileName, contentType));
        Assert.Equal(3, received.CopiesCount);
        Assert.Equal("a.pdf", metadata.JobTitle);
    }
}
