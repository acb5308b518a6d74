using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using JobService.StandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Spooler.Host;
using Xunit;
using static Spooler.Tests.TestHelpers;

namespace Spooler.Tests.ClientMode;

/// <summary>
/// The job service stand-in, a server spooler and a client spooler in Multiuser mode, both started
/// as Program starts them from the shipped configuration in their own working folders, and a
/// desktop client on the client spooler's hub that answers token requests with a token from the job
/// service.
/// </summary>
public class ClientModeFixture : IAsyncLifetime
{
    public const string UserName = "alice";
    private readonly string previousDirectory = Directory.GetCurrentDirectory();
    private readonly List<(SpoolerBootstrapper Bootstrapper, Task Running)> spoolers = new();

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "client-mode-" + Guid.NewGuid());
    public Guid ServerSpoolerId { get; } = Guid.NewGuid();
    public Guid ClientSpoolerId { get; } = Guid.NewGuid();
    public int ServerHttpPort { get; } = FreePort();
    public int ClientIppPort { get; } = FreePort();
    public int ClientLprPort { get; } = FreePort();
    public string ServerFolder => Path.Combine(Folder, "server");
    public string ClientFolder => Path.Combine(Folder, "client");
    public string ClientUrl => $"http://127.0.0.1:{ClientIppPort}";
    /// <summary>Where the client's disconnect event writes the client id and its deployed print queues.</summary>
    public string Disconnected => Path.Combine(ClientFolder, "disconnected.txt");
    public WebApplication JobService { get; private set; }
    public string JobServiceUrl { get; private set; }
    public Received Received => JobService.Services.GetRequiredService<Received>();
    public IServiceProvider ClientServices => spoolers[^1].Bootstrapper.SpoolerWebHost.Services;
    public HubConnection Desktop { get; private set; }

    /// <summary>How the desktop client answers SendAccessToken; a test may hold the answer back.</summary>
    public Func<string, Task> AnswerTokenRequest { get; set; }

    /// <summary>What the desktop client received, per hub method.</summary>
    public ConcurrentDictionary<string, ConcurrentQueue<JsonElement>> Notifications { get; } = new();

    public HttpClient Http { get; } = new();

    /// <summary>Without a job service or a server spooler: the site server's ports are closed.</summary>
    protected virtual bool Offline => false;

    public async Task InitializeAsync()
    {
        AnswerTokenRequest = SendToken;
        var jobServicePort = FreePort();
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
            File.WriteAllText(Path.Combine(ClientFolder, "event-handlers", "ClientDisconnectedFromSpooler.ps1"), $"[IO.File]::WriteAllText('{Disconnected}', "
                + "\"$($variable.Value.ClientId): $(@($variable.Value.PrintQueues | ForEach-Object QueueName) -join ',')\")");
            local["SpoolerOptions"]!["UserInterfacePort"] = FreePort();
            local["JobReceivingOptions"]!["IppPort"] = ClientIppPort;
            local["JobReceivingOptions"]!["SQLPRPrt"] = ClientLprPort;
            var siteServer = SiteServer(jobServicePort, ServerHttpPort);
            siteServer["Alias"] = "site";
            return siteServer;
        });

        Desktop = new HubConnectionBuilder().WithUrl($"{ClientUrl}/clientshub?clientID={UserName}").Build();
        Desktop.On<JsonElement>("SendAccessToken", command => AnswerTokenRequest(command.GetProperty("nonce").GetString()));
        Desktop.On<JsonElement>("SendCachedAccessToken", command => SendToken(command.GetProperty("nonce").GetString()));
        foreach (var method in new[] { "SendPrintJobNotification", "SendServerConnectionStatusChanged", "SendUndeliveredJobNotification", "ShowEmergencyPrint" })
        {
            Desktop.On<JsonElement>(method, command => Notifications.GetOrAdd(method, _ => new()).Enqueue(command));
        }

        await Desktop.StartAsync();
    }

    public async Task DisposeAsync()
    {
        if (Desktop != null)
        {
            await Desktop.DisposeAsync();
        }

        foreach (var (bootstrapper, running) in spoolers)
        {
            await bootstrapper.Stop();
            await running;
            bootstrapper.Dispose();
        }

        if (JobService != null)
        {
            await JobService.DisposeAsync();
        }

        Http.Dispose();
        Directory.SetCurrentDirectory(previousDirectory);
        SqliteConnection.ClearAllPools();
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

    /// <summary>
    /// Starts a spooler in Folder/name from the shipped configuration with free ports, its own store
    /// and database; the configuration paths are relative to the working directory, as in a real start.
    /// </summary>
    private async Task StartSpooler(string name, Guid id, Func<JsonNode, JsonObject> configure)
    {
        var folder = Path.Combine(Folder, name);
        var configuration = Directory.CreateDirectory(Path.Combine(folder, "configuration")).FullName;
        foreach (var file in new[] { "logging.json", "local.json", "cached.json" })
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "configuration", file), Path.Combine(configuration, file));
        }

        Directory.CreateDirectory(Path.Combine(folder, "user-interface"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "user-interface", "index.html"), Path.Combine(folder, "user-interface", "index.html"));
        var localPath = Path.Combine(configuration, "local.json");
        var local = JsonNode.Parse(File.ReadAllText(localPath))!;
        local["SpoolerOptions"]!["DatabaseDirectoryPath"] = folder;
        local["SpoolerOptions"]!["DeviceRepositoryPath"] = Path.Combine(folder, "Devices");
        local["JobReceivingOptions"]!["IppPort"] = FreePort();
        local["JobReceivingOptions"]!["SQLPRPrt"] = FreePort();
        local["JobStoreOptions"] = new JsonObject { ["Path"] = Path.Combine(folder, "JobStore") };
        local["SiteServerOptions"] = new JsonObject { ["SiteServers"] = new JsonArray(configure(local)), ["EnableManualSiteServerSelection"] = Offline };
        File.WriteAllText(localPath, local.ToJsonString());
        File.WriteAllText(Path.Combine(configuration, "static.json"), new JsonObject { ["SpoolerOptions"] = new JsonObject { ["Guid"] = id.ToString() } }.ToJsonString());

        Directory.SetCurrentDirectory(folder);
        var bootstrapper = new SpoolerBootstrapper();
        bootstrapper.InitializeWebHost();
        spoolers.Add((bootstrapper, bootstrapper.Run()));
        await Eventually(() => Offline ? Listening(ClientLprPort) : Received.Spoolers.ContainsKey(id));
    }

    private static bool Listening(int port)
    {
        try
        {
            using var client = new TcpClient("127.0.0.1", port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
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
