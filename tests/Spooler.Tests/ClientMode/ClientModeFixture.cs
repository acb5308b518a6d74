using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using JobService.StandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static Spooler.Tests.TestHelpers;

namespace Spooler.Tests.ClientMode;

/// <summary>
/// The job service stand-in, a server spooler and a client spooler in Multiuser mode, both started
/// as Program starts them (see TestSpooler) in their own working folders, and the desktop-client
/// stand-in (stubs/DesktopClient) on the client spooler's hub, which answers token requests with a
/// token from the job service.
/// </summary>
public class ClientModeFixture : IAsyncLifetime
{
    public const string UserName = "alice";
    private readonly List<TestSpooler> spoolers = new();
    private Process desktop;
    private bool desktopConnected;

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "client-mode-" + Guid.NewGuid());
    public Guid ServerSpoolerId { get; } = Guid.NewGuid();
    public Guid ClientSpoolerId { get; } = Guid.NewGuid();
    public int ServerHttpPort { get; } = FreePort();
    public int ClientIppPort { get; } = FreePort();
    public int ClientLprPort { get; } = FreePort();
    public string ServerFolder => Path.Combine(Folder, "server");
    public string ClientFolder => Path.Combine(Folder, "client");
    public string ClientUrl => $"http://127.0.0.1:{ClientIppPort}";
    /// <summary>Where the client's disconnect events add a line each: the client id and its deployed print queues.</summary>
    public string Disconnected => Path.Combine(ClientFolder, "disconnected.txt");
    public WebApplication JobService { get; private set; }
    public string JobServiceUrl { get; private set; }
    public Received Received => JobService.Services.GetRequiredService<Received>();
    public IServiceProvider ClientServices => spoolers[^1].Services;

    /// <summary>What the desktop client received and printed, per hub method.</summary>
    public ConcurrentDictionary<string, ConcurrentQueue<JsonElement>> Notifications { get; } = new();

    public HttpClient Http { get; } = new();

    /// <summary>Without a job service or a server spooler: the site server's ports are closed.</summary>
    protected virtual bool Offline => false;

    public async Task InitializeAsync()
    {
        var jobServicePort = FreePort();
        JobServiceUrl = $"http://127.0.0.1:{jobServicePort}";
        if (!Offline)
        {
            JobService = JobServiceStandIn.Create(new[] { "--urls=http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            await JobService.StartAsync();
            JobServiceUrl = JobService.Urls.Single();
            jobServicePort = new Uri(JobServiceUrl).Port;

            await StartSpooler("server", ServerSpoolerId, local =>
            {
                local["HttpServerOptions"]!["Port"] = ServerHttpPort;
                local["AuthorityOptions"] = new JsonObject { ["Authority"] = JobServiceUrl, ["RequireHttpsMetadata"] = false, ["Audience"] = JobServiceUrl + "/resources" };
                local["ServerSpoolerAuthorityOptions"] = new JsonObject { ["ClientId"] = "spooler", ["ClientSecret"] = "secret" };
                return SiteServer(jobServicePort, 0);
            });
        }

        await StartSpooler("client", ClientSpoolerId, local =>
        {
            local["SpoolerOptions"]!["Mode"] = "Multiuser";
            local["SpoolerOptions"]!["EventEngineEnabled"] = true;
            Directory.CreateDirectory(Path.Combine(ClientFolder, "event-handlers"));
            File.WriteAllText(Path.Combine(ClientFolder, "event-handlers", "ClientDisconnectedFromSpooler.ps1"), $"[IO.File]::AppendAllText('{Disconnected}', "
                + "\"$($variable.Value.ClientId): $(@($variable.Value.PrintQueues | ForEach-Object QueueName) -join ',')`n\")");
            local["SpoolerOptions"]!["UserInterfacePort"] = FreePort();
            local["JobReceivingOptions"]!["IppPort"] = ClientIppPort;
            local["JobReceivingOptions"]!["SQLPRPrt"] = ClientLprPort;
            var siteServer = SiteServer(jobServicePort, ServerHttpPort);
            siteServer["Alias"] = "site";
            return siteServer;
        });

        desktop = StartStandIn("DesktopClient.StandIn", Printed, ClientUrl, UserName, JobServiceUrl);
        await Eventually(() => desktopConnected);
    }

    public async Task DisposeAsync()
    {
        if (desktop != null)
        {
            Stop(desktop);
        }

        // The client first: each spooler restores the working directory it was started from.
        foreach (var spooler in Enumerable.Reverse(spoolers))
        {
            await spooler.DisposeAsync();
        }

        if (JobService != null)
        {
            await JobService.DisposeAsync();
        }

        Http.Dispose();
        Directory.Delete(Folder, recursive: true);
    }

    /// <summary>The user's access token, as the job service's sign-in issues it.</summary>
    public async Task<string> Token()
    {
        var response = await Http.PostAsync($"{JobServiceUrl}/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "password", ["client_id"] = "desktop-client", ["username"] = UserName, ["password"] = "any",
        }));
        return (string)JsonNode.Parse(await response.Content.ReadAsStringAsync())!["access_token"];
    }

    /// <summary>Answers a token request as the desktop client does: POST /access-tokens with the nonce.</summary>
    public async Task SendToken(string nonce)
    {
        var token = await Token();
        using var request = new HttpRequestMessage(HttpMethod.Post, $"{ClientUrl}/access-tokens") { Content = JsonContent.Create(new { nonce, accessToken = token }) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        (await Http.SendAsync(request)).EnsureSuccessStatusCode();
    }

    /// <summary>Reads a line of the desktop client: "Connected to …" or a notification, "{method} {command}".</summary>
    private void Printed(string line)
    {
        desktopConnected |= line.StartsWith("Connected to ");
        var parts = line.Split(' ', 2);
        if (parts[0] is "SendPrintJobNotification" or "SendServerConnectionStatusChanged" or "SendUndeliveredJobNotification" or "ShowEmergencyPrint")
        {
            Notifications.GetOrAdd(parts[0], _ => new()).Enqueue(JsonDocument.Parse(parts[1]).RootElement.Clone());
        }
    }

    /// <summary>Starts a spooler in Folder/name with the site server that configure returns.</summary>
    private async Task StartSpooler(string name, Guid id, Func<JsonNode, JsonObject> configure)
    {
        spoolers.Add(await TestSpooler.Start(Path.Combine(Folder, name), id,
            local => local["SiteServerOptions"] = new JsonObject { ["SiteServers"] = new JsonArray(configure(local)), ["EnableManualSiteServerSelection"] = Offline },
            () => Offline ? Listening(ClientLprPort) : Received.Spoolers.ContainsKey(id)));
    }

    private static JsonObject SiteServer(int jobServicePort, int serverSpoolerPort) =>
        new() { ["Scheme"] = "http", ["Host"] = "127.0.0.1", ["JobServicePort"] = jobServicePort, ["ServerSpoolerPort"] = serverSpoolerPort };
}

[CollectionDefinition(nameof(ClientModeCollection), DisableParallelization = true)]
public class ClientModeCollection : ICollectionFixture<ClientModeFixture>
{
}

public sealed class OfflineClientFixture : ClientModeFixture
{
    protected override bool Offline => true;
}

[CollectionDefinition(nameof(OfflineClientCollection), DisableParallelization = true)]
public class OfflineClientCollection : ICollectionFixture<OfflineClientFixture>
{
}
