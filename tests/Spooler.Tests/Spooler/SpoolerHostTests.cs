using System.Net;
using System.Text.Json.Nodes;
using Xunit;
using static Spooler.Tests.TestHelpers;

namespace Spooler.Tests.Spooler;

/// <summary>
/// The spooler started as Program starts it (see TestSpooler), in server mode.
/// </summary>
public sealed class SpoolerHostFixture : IAsyncLifetime
{
    private TestSpooler spooler;

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "spooler-host-" + Guid.NewGuid());
    public int HttpPort { get; } = FreePort();
    public int JobServicePort { get; } = FreePort();
    public IServiceProvider Services => spooler.Services;
    public string JobStore => Path.Combine(Folder, "JobStore");
    public HttpClient Http { get; } = new();

    public async Task InitializeAsync()
    {
        spooler = await TestSpooler.Start(Folder, null, local =>
        {
            local["HttpServerOptions"]!["Port"] = HttpPort;
            local["SiteServerOptions"]!["SiteServers"]![0]!["JobServicePort"] = JobServicePort;
            // Update packages are signed with a test certificate that the system does not trust.
            local["SpoolerUpdateOptions"] = new JsonObject { ["RequireTrustedCertificate"] = false };
        }, () => Listening(HttpPort));
    }

    public async Task DisposeAsync()
    {
        await spooler.DisposeAsync();
        Http.Dispose();
    }
}

[CollectionDefinition(nameof(SpoolerHostCollection), DisableParallelization = true)]
public class SpoolerHostCollection : ICollectionFixture<SpoolerHostFixture>
{
}

[Collection(nameof(SpoolerHostCollection))]
public class SpoolerHostTests
{
    private readonly SpoolerHostFixture host;

    public SpoolerHostTests(SpoolerHostFixture host) => this.host = host;

    [Fact]
    public async Task LivenessAnswersOnTheHttpPort()
    {
        var response = await host.Http.GetAsync($"http://127.0.0.1:{host.HttpPort}/health/liveness");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task ReadinessFailsWhileNoJobServiceIsConnected()
    {
        var response = await host.Http.GetAsync($"http://127.0.0.1:{host.HttpPort}/health/readiness");

        Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
    }

    [Fact]
    public async Task SpoolerInfoListsTheConfiguredFeatures()
    {
        var info = JsonNode.Parse(await host.Http.GetStringAsync($"http://127.0.0.1:{host.HttpPort}/spooler/info"))!;

        Assert.Equal(new[] { "JobDataSingleUseToken", "JobDataAvailability" }, info["availableFeatures"]!.AsArray().Select(f => f!.ToString()));
    }
}
