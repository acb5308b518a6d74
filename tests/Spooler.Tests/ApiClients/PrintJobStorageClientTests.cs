using System.Net;
using System.Text;
using Azure;
using WelsaRio.Api.PrintJobStorage;
using WelsaRio.Api.PrintJobStorage.Models;
using Xunit;

namespace Spooler.Tests.ApiClients;

public class PrintJobStorageClientTests
{
    private readonly Dictionary<string, byte[]> documents = new();
    private readonly List<string> requests = new();

    /// <summary>
    /// A print-job storage keeping documents by path: PUT stores (201), GET returns them (200) or
    /// 404, POST .../print-jobs/ids answers with the requested ids it holds.
    /// </summary>
    private (int, byte[]) Handle(HttpListenerRequest request, byte[] body)
    {
        requests.Add(request.HttpMethod + " " + request.Url!.PathAndQuery);
        var path = request.Url.AbsolutePath;
        switch (request.HttpMethod)
        {
            case "PUT":
                documents[path] = body;
                return (201, null);
            case "POST" when path == "/tenants/t1/print-jobs/ids":
                var ids = System.Text.Json.JsonDocument.Parse(body).RootElement.GetProperty("printJobIds").EnumerateArray()
                    .Select(x => x.GetGuid()).Where(id => documents.ContainsKey($"/tenants/t1/print-jobs/{id}/data"));
                return (200, Encoding.UTF8.GetBytes(System.Text.Json.JsonSerializer.Serialize(ids)));
            default:
                return documents.TryGetValue(path, out var document) ? (200, document) : (404, null);
        }
    }

    [Fact]
    public async Task UploadsAndDownloadsJobDataUnderTheTenantsPath()
    {
        using var listener = new LoopbackListener(Handle);
        var jobId = Guid.NewGuid();
        var client = new PrintJobStorageClientFactory(new HttpClient()).CreatePrintJobClient(new Uri(listener.Url), "t1", jobId);

        await client.UploadDataAsync(new MemoryStream(new byte[] { 7, 8, 9 }));
        var response = await client.RetrieveDataAsync(3);
        using var copy = new MemoryStream();
        await response.Value.CopyToAsync(copy);

        Assert.Equal(new byte[] { 7, 8, 9 }, copy.ToArray());
        Assert.Equal(new[] { $"PUT /tenants/t1/print-jobs/{jobId}/data", $"GET /tenants/t1/print-jobs/{jobId}/data?length=3" }, requests);
    }

    [Fact]
    public async Task MissingDocumentThrowsRequestFailedExceptionWithTheStatus()
    {
        using var listener = new LoopbackListener(Handle);
        var client = new PrintJobStorageClientFactory(new HttpClient()).CreatePrintJobClient(new Uri(listener.Url), "t1", Guid.NewGuid());

        var e = await Assert.ThrowsAsync<RequestFailedException>(() => client.RetrieveMetadataAsync());

        Assert.Equal(404, e.Status);
    }

    [Fact]
    public async Task FilteredIdsPostsTheIdsAsJson()
    {
        using var listener = new LoopbackListener(Handle);
        var factory = new PrintJobStorageClientFactory(new HttpClient());
        var stored = Guid.NewGuid();
        await factory.CreatePrintJobClient(new Uri(listener.Url), "t1", stored).UploadDataAsync(new MemoryStream(new byte[] { 1 }));

        var ids = await factory.CreatePrintJobsClient(new Uri(listener.Url), "t1").GetFilteredIdsAsync(new JobIdsFilter(new[] { stored, Guid.NewGuid() }));

        Assert.Equal(new[] { stored }, ids.Value);
    }
}
