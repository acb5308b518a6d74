using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using JobService.StandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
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
    private TestSpooler spooler;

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
        var remote = Path.Combine(Directory.CreateDirectory(Folder).FullName, "remote.json");
        JobService = JobServiceStandIn.Create(new[] { "--urls=http://127.0.0.1:0", $"--SpoolerConfigurationFile={remote}", "--Cards:1234=alice", "--Logging:LogLevel:Default=Warning" });
        await JobService.StartAsync();
        JobServiceUrl = JobService.Urls.Single();
        var jobServicePort = new Uri(JobServiceUrl).Port;
        File.WriteAllText(remote, new JsonObject
        {
            ["SiteServerOptions"] = new JsonObject { ["SiteServers"] = new JsonArray(SiteServer(jobServicePort, "from-job-service")) },
        }.ToJsonString());

        spooler = await TestSpooler.Start(Folder, Guid.Parse(SpoolerId), local =>
        {
            local["HttpServerOptions"]!["Port"] = HttpPort;
            local["JobReceivingOptions"]!["SQLPRPrt"] = LprPort;
            local["SiteServerOptions"] = new JsonObject
            {
                ["SiteServerSources"] = new JsonArray("JobService"),
                ["SiteServers"] = new JsonArray(SiteServer(jobServicePort, "local")),
            };
            local["StatusReportingOptions"] = new JsonObject { ["ReportingInterval"] = "00:00:02", ["MaxJitter"] = "00:00:00.100" };
            local["AuthorityOptions"] = new JsonObject { ["Authority"] = JobServiceUrl, ["RequireHttpsMetadata"] = false, ["Audience"] = JobServiceUrl + "/resources" };
            local["ServerSpoolerAuthorityOptions"] = new JsonObject { ["ClientId"] = "spooler", ["ClientSecret"] = "secret" };
        }, () => Received.Spoolers.ContainsKey(Guid.Parse(SpoolerId)));
    }

    public async Task DisposeAsync()
    {
        await spooler.DisposeAsync();
        await JobService.DisposeAsync();
        Http.Dispose();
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
