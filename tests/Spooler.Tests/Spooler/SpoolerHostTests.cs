using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using Spooler.Host;
using Xunit;
using static Spooler.Tests.TestHelpers;

namespace Spooler.Tests.Spooler;

/// <summary>
/// The spooler started as Program starts it: the real bootstrapper, the shipped configuration in a
/// temporary working folder, with free ports and the store and database in that folder.
/// </summary>
public sealed class SpoolerHostFixture : IAsyncLifetime
{
    private readonly string previousDirectory = Directory.GetCurrentDirectory();
    private SpoolerBootstrapper bootstrapper;
    private Task running;

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "spooler-host-" + Guid.NewGuid());
    public int HttpPort { get; } = FreePort();
    public int LprPort { get; } = FreePort();
    public int JobServicePort { get; } = FreePort();
    public IServiceProvider Services => bootstrapper.SpoolerWebHost.Services;
    public string JobStore => Path.Combine(Folder, "JobStore");
    public HttpClient Http { get; } = new();

    public async Task InitializeAsync()
    {
        var configuration = Directory.CreateDirectory(Path.Combine(Folder, "configuration")).FullName;
        foreach (var file in new[] { "logging.json", "local.json", "cached.json" })
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "configuration", file), Path.Combine(configuration, file));
        }

        var localPath = Path.Combine(configuration, "local.json");
        var local = JsonNode.Parse(File.ReadAllText(localPath))!;
        local["SpoolerOptions"]!["DatabaseDirectoryPath"] = Folder;
        local["HttpServerOptions"]!["Port"] = HttpPort;
        local["JobReceivingOptions"]!["IppPort"] = FreePort();
        local["JobReceivingOptions"]!["SQLPRPrt"] = LprPort;
        local["SiteServerOptions"]!["SiteServers"]![0]!["JobServicePort"] = JobServicePort;
        local["JobStoreOptions"] = new JsonObject { ["Path"] = JobStore };
        // Update packages are signed with a test certificate that the system does not trust.
        local["SpoolerUpdateOptions"] = new JsonObject { ["RequireTrustedCertificate"] = false };
        File.WriteAllText(localPath, local.ToJsonString());

        // The configuration paths are relative to the working directory, as in a real start.
        Directory.SetCurrentDirectory(Folder);
        bootstrapper = new SpoolerBootstrapper();
        bootstrapper.InitializeWebHost();
        running = bootstrapper.Run();

        for (var attempt = 0; ; attempt++)
        {
            try
            {
                await Http.GetAsync($"http://127.0.0.1:{HttpPort}/health");
                return;
            }
            catch (HttpRequestException) when (attempt < 100 && !running.IsCompleted)
            {
                await Task.Delay(100);
            }
        }
    }

    public async Task DisposeAsync()
    {
        await bootstrapper.Stop();
        await running;
        bootstrapper.Dispose();
        Http.Dispose();
        Directory.SetCurrentDirectory(previousDirectory);
        SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, recursive: true);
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

    [Fact]
    public async Task LprJobIsAcknowledgedAndItsDataLandsInTheJobStore()
    {
        var payload = Encoding.ASCII.GetBytes("%!PS\nshowpage\n" + Guid.NewGuid());

        await new global::LprSender.LprSender(NullLoggerFactory.Instance, "127.0.0.1", host.LprPort)
            .Send("alice", "secure", "job.ps", "Quarterly report", new MemoryStream(payload), payload.Length);

        Assert.Contains(Directory.GetFiles(host.JobStore, "*.job"), file => File.ReadAllBytes(file).SequenceEqual(payload));
    }

    [Fact]
    public void DatabaseHasTheDevicesAndRecentDevicesTables()
    {
        using var connection = new SqliteConnection($"Data Source={Path.Combine(host.Folder, "spooler.db")};Mode=ReadOnly");
        connection.Open();
        using var command = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", connection);
        using var reader = command.ExecuteReader();
        var tables = new List<string>();
        while (reader.Read())
        {
            tables.Add(reader.GetString(0));
        }

        Assert.Contains("Devices", tables);
        Assert.Contains("RecentDevices", tables);
    }
}
