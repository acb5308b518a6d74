using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using JobService.StandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Spooler.Host;
using Xunit;
using static Spooler.Tests.TestHelpers;

namespace Spooler.Tests.CloudJobs;

/// <summary>
/// The job service stand-in on 127.0.0.1 and the spooler started as Program starts it, in server
/// mode, with the shipped configuration pointed at the stand-in in a temporary working folder.
/// </summary>
public sealed class CloudJobsFixture : IAsyncLifetime
{
    public const string SpoolerId = "ec3ddf4b-9a43-49cd-8d16-de4ab9ea685a";
    private readonly string previousDirectory = Directory.GetCurrentDirectory();
    private SpoolerBootstrapper bootstrapper;
    private Task running;

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "cloud-jobs-" + Guid.NewGuid());
    public int HttpPort { get; } = FreePort();
    public int LprPort { get; } = FreePort();
    public string JobStore => Path.Combine(Folder, "JobStore");
    public WebApplication JobService { get; private set; }
    public string JobServiceUrl { get; private set; }
    public Received Received => JobService.Services.GetRequiredService<Received>();
    public HttpClient Http { get; } = new();

    public async Task InitializeAsync()
    {
        var configuration = Directory.CreateDirectory(Path.Combine(Folder, "configuration")).FullName;
        var remote = Path.Combine(Folder, "remote.json");
        JobService = JobServiceStandIn.Create(new[] { "--urls=http://127.0.0.1:0", $"--SpoolerConfigurationFile={remote}", "--Cards:1234=alice", "--Logging:LogLevel:Default=Warning" });
        await JobService.StartAsync();
        JobServiceUrl = JobService.Urls.Single();
        var jobServicePort = new Uri(JobServiceUrl).Port;
        File.WriteAllText(remote, new JsonObject
        {
            ["SiteServerOptions"] = new JsonObject { ["SiteServers"] = new JsonArray(SiteServer(jobServicePort, "from-job-service")) },
        }.ToJsonString());

        foreach (var file in new[] { "logging.json", "local.json", "cached.json" })
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "configuration", file), Path.Combine(configuration, file));
        }

        File.WriteAllText(Path.Combine(configuration, "static.json"), $"{{\"SpoolerOptions\":{{\"Guid\":\"{SpoolerId}\"}}}}");

        var localPath = Path.Combine(configuration, "local.json");
        var local = JsonNode.Parse(File.ReadAllText(localPath))!;
        local["SpoolerOptions"]!["DatabaseDirectoryPath"] = Folder;
        local["SpoolerOptions"]!["DeviceRepositoryPath"] = Path.Combine(Folder, "Devices");
        local["HttpServerOptions"]!["Port"] = HttpPort;
        local["JobReceivingOptions"]!["IppPort"] = FreePort();
        local["JobReceivingOptions"]!["SQLPRPrt"] = LprPort;
        local["JobStoreOptions"] = new JsonObject { ["Path"] = JobStore };
        local["SiteServerOptions"] = new JsonObject
        {
            ["SiteServerSources"] = new JsonArray("JobService"),
            ["SiteServers"] = new JsonArray(SiteServer(jobServicePort, "local")),
        };
        local["StatusReportingOptions"] = new JsonObject { ["ReportingInterval"] = "00:00:02", ["MaxJitter"] = "00:00:00.100" };
        local["AuthorityOptions"] = new JsonObject { ["Authority"] = JobServiceUrl, ["RequireHttpsMetadata"] = false, ["Audience"] = JobServiceUrl + "/resources" };
        local["ServerSpoolerAuthorityOptions"] = new JsonObject { ["ClientId"] = "spooler", ["ClientSecret"] = "secret" };
        File.WriteAllText(localPath, local.ToJsonString());

        // The configuration paths are relative to the working directory, as in a real start.
        Directory.SetCurrentDirectory(Folder);
        bootstrapper = new SpoolerBootstrapper();
        bootstrapper.InitializeWebHost();
        running = bootstrapper.Run();
        await Eventually(() => Received.Spoolers.ContainsKey(Guid.Parse(SpoolerId)));
    }

    public async Task DisposeAsync()
    {
        // Stopped once, as on Ctrl+C: Stop() and then the end of Run() would stop every service twice.
        bootstrapper.SpoolerWebHost.Services.GetRequiredService<IHostApplicationLifetime>().StopApplication();
        await running;
        bootstrapper.Dispose();
        await JobService.DisposeAsync();
        Http.Dispose();
        Directory.SetCurrentDirectory(previousDirectory);
        SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, recursive: true);
    }

    /// <summary>Sends a job over LPR and returns its id once its ticket is at the job service.</summary>
    public async Task<Guid> SendLprJob(string user)
    {
        var title = "Report " + Guid.NewGuid();
        var payload = Encoding.ASCII.GetBytes("%!PS\nshowpage\n");
        await new global::LprSender.LprSender(NullLoggerFactory.Instance, "127.0.0.1", LprPort)
            .Send(user, "secure", "job.ps", title, new MemoryStream(payload), payload.Length);
        JsonNode ticket = null;
        await Eventually(() => (ticket = Received.Tickets.Values.FirstOrDefault(t => (string)t["jobTitle"] == title)) != null);
        return ticket["jobId"]!.GetValue<Guid>();
    }

    /// <summary>Sends a hub command through the stand-in's own command endpoint.</summary>
    public Task<HttpResponseMessage> SendCommand(string method, object command) =>
        Http.PostAsync($"{JobServiceUrl}/spoolers/{SpoolerId}/commands/{method}", JsonContent(command));

    /// <summary>An access token that the stand-in issues for a password grant.</summary>
    public async Task<AuthenticationHeaderValue> Bearer(string user)
    {
        var response = await Http.PostAsync($"{JobServiceUrl}/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "password", ["client_id"] = "tests", ["username"] = user, ["password"] = "any",
        }));
        return new AuthenticationHeaderValue("Bearer", (string)JsonNode.Parse(await response.Content.ReadAsStringAsync())!["access_token"]);
    }

    public static StringContent JsonContent(object value) =>
        new(System.Text.Json.JsonSerializer.Serialize(value), Encoding.UTF8, "application/json");

    private static JsonObject SiteServer(int port, string alias) =>
        new() { ["Scheme"] = "http", ["Host"] = "127.0.0.1", ["JobServicePort"] = port, ["Alias"] = alias };
}

[CollectionDefinition(nameof(CloudJobsCollection), DisableParallelization = true)]
public class CloudJobsCollection : ICollectionFixture<CloudJobsFixture>
{
}
