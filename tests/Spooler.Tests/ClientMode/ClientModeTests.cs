using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Spooler.Client.Authentication;
using Spooler.Client.Connections;
using Spooler.Domain;
using Spooler.Emergency;
using Spooler.JobReception.Store;
using Spooler.JobServiceCommunication;
using Spooler.Queues.Management;
using WelsaRio.Api.JobService.Models;
using Xunit;
using static Spooler.Tests.ClientMode.ClientModeFixture;
using static Spooler.Tests.TestHelpers;

namespace Spooler.Tests.ClientMode;

[Collection(nameof(ClientModeCollection))]
public class ClientModeTests
{
    private readonly ClientModeFixture host;

    public ClientModeTests(ClientModeFixture host) => this.host = host;

    [Fact]
    public async Task TokenHandOffThroughTheHubCompletesRetrieveToken()
    {
        var token = await host.ClientServices.GetRequiredService<IClientService>().RetrieveToken(UserName, false, CancellationToken.None);

        Assert.Equal(UserName, ApiUser.CreateFromToken(token).Username);
    }

    [SkippableFact]
    public async Task HubTracksConnectionsAndForwardsTheJobServicesNotification()
    {
        Skip.IfNot(File.Exists("/run/cups/cups.sock"), "CUPS (Debian package cups) is not running");
        var tracker = host.ClientServices.GetRequiredService<IClientConnectionsTracker>();
        var queues = host.ClientServices.GetRequiredService<IQueueManager>();
        var client = "bob" + Guid.NewGuid().ToString("N")[..6];
        Assert.True(await queues.DeployPrintQueue(client, new PrintQueueDescriptor { QueueName = "color", DisplayName = "Colour" }, default));
        var bob = new HubConnectionBuilder().WithUrl($"{host.ClientUrl}/clientshub?clientID={client}").Build();
        await bob.StartAsync();
        await Eventually(() => tracker.IsClientConnected(client));
        await bob.DisposeAsync();
        await Eventually(() => !tracker.IsClientConnected(client));
        // The disconnect event carries the client's deployed print queues.
        await Eventually(() => File.Exists(host.Disconnected) && File.ReadAllLines(host.Disconnected).Contains($"{client}: color"));
        await CupsQueueMade($"Q-{client}-color");
        await queues.DeleteDeployedPrintQueue(client, "color", default);

        var message = "Printed " + Guid.NewGuid();
        var response = await host.Http.PostAsync($"{host.JobServiceUrl}/spoolers/{host.ClientSpoolerId}/commands/NotifyUser",
            new StringContent(new JsonObject { ["username"] = UserName, ["notificationMessage"] = message }.ToJsonString(), Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
        await Eventually(() => host.Notifications.TryGetValue("SendPrintJobNotification", out var received)
            && received.Any(n => n.GetProperty("notificationMessage").GetString() == message));
    }

    [Fact]
    public async Task LprJobIsForwardedToTheServerSpoolerWhichCreatesTheTicket()
    {
        var title = "Report " + Guid.NewGuid();
        var payload = Encoding.ASCII.GetBytes("%!PS\nshowpage\n");

        await new global::LprSender.LprSender(NullLoggerFactory.Instance, "127.0.0.1", host.ClientLprPort)
            .Send(UserName, "secure", "job.ps", title, new MemoryStream(payload), payload.Length);

        JsonNode ticket = null;
        await Eventually(() => (ticket = host.Received.Tickets.Values.FirstOrDefault(t => (string)t["jobTitle"] == title)) != null);
        Assert.Equal(host.ServerSpoolerId.ToString(), (string)ticket["spoolerId"]);
        Assert.Equal(UserName, (string)ticket["owner"]);
        var jobId = (string)ticket["jobId"];
        Assert.Equal(payload, File.ReadAllBytes(Path.Combine(host.ServerFolder, "JobStore", jobId + ".job")));
        await Eventually(() => !Directory.EnumerateFiles(Path.Combine(host.ClientFolder, "JobStore"), jobId + ".*").Any());
    }

    [Fact]
    public async Task RecentDevicesAreSyncedIntoTheDatabaseAndAStoredJobIsReleasedToOne()
    {
        using var printer = await PrinterStandIn.Start("raw");
        var device = new Device(Random.Shared.Next(1000, int.MaxValue), $"raw://127.0.0.1:{printer.Port}", "Floor 2", null, "utf-8", DeviceVendor.Xerox);
        host.Received.RecentDevices.GetOrAdd(UserName, _ => new())[device.Id] = new RecentDevice(device, DateTime.UtcNow);
        using (var scope = host.ClientServices.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IRecentDevicesSynchronizer>().SynchronizeDevices(CancellationToken.None);
        }

        var bearer = new AuthenticationHeaderValue("Bearer", await host.Token());
        using var devicesRequest = new HttpRequestMessage(HttpMethod.Get, $"{host.ClientUrl}/emergency-print/devices") { Headers = { Authorization = bearer } };
        var devices = JsonNode.Parse(await (await host.Http.SendAsync(devicesRequest)).Content.ReadAsStringAsync())!.AsArray();
        Assert.Contains(devices, d => (long)d!["id"] == device.Id && (string)d["printingEndpoint"] == device.PrintingEndpoint);

        var store = host.ClientServices.GetRequiredService<IJobStore>();
        var job = new JobInfo2D { Id = Guid.NewGuid(), Title = "Offline report", QueueName = "secure", ReceivedUserName = UserName };
        await store.SaveJobData(job.Id, new MemoryStream(Encoding.ASCII.GetBytes("%!PS\nshowpage\n")), CancellationToken.None);
        await store.SaveJobInfo(job, CancellationToken.None);
        using var release = new HttpRequestMessage(HttpMethod.Post, $"{host.ClientUrl}/emergency-print/devices/{device.Id}/jobs/{job.Id}/print-session") { Headers = { Authorization = bearer } };

        Assert.Equal(HttpStatusCode.OK, (await host.Http.SendAsync(release)).StatusCode);
        Assert.Contains("showpage", Encoding.ASCII.GetString(await printer.Received(".data")));
        Assert.True((await store.GetJobInfo(job.Id, CancellationToken.None))!.EmergencyPrint);
    }

    [Fact]
    public async Task OfflineJobIsSynchronisedAsATicketAtTheJobService()
    {
        var store = host.ClientServices.GetRequiredService<IJobStore>();
        var ids = new[] { Guid.NewGuid(), Guid.NewGuid() };
        foreach (var id in ids)
        {
            await store.SaveJobInfo(new JobInfo2D { Id = id }, CancellationToken.None);
        }

        // The job listed first belongs to a user whose desktop client is gone; the one after it is still sent.
        var listed = (await store.GetAllJobIds(CancellationToken.None)).Where(ids.Contains).ToList();
        await store.SaveJobInfo(new JobInfo2D { Id = listed[0], QueueName = "secure", ReceivedUserName = "gone", NeedsSynchronization = true }, CancellationToken.None);
        var job = new JobInfo2D { Id = listed[1], Title = "Kept offline", QueueName = "secure", ReceivedUserName = UserName, SenderAddress = "127.0.0.1", SpoolerId = host.ClientSpoolerId, NeedsSynchronization = true };
        await store.SaveJobData(job.Id, new MemoryStream(Encoding.ASCII.GetBytes("%!PS\nshowpage\n")), CancellationToken.None);
        await store.SaveJobInfo(job, CancellationToken.None);

        await host.ClientServices.GetRequiredService<IJobSynchronizationHandler>().SynchronizeOfflineJobs(CancellationToken.None);

        Assert.True(host.Received.Tickets.TryGetValue(job.Id, out var ticket));
        Assert.Equal(host.ClientSpoolerId.ToString(), (string)ticket["spoolerId"]);
    }

    [Fact]
    public async Task TokenForANonceOlderThanTheAuthenticationTimeoutIsRefused()
    {
        // A client of the hub that keeps the nonces of the token requests instead of answering them;
        // the first is the client-connected event's (the fixture's spooler runs the event engine).
        var nonces = new System.Collections.Concurrent.ConcurrentQueue<string>();
        var withholding = new HubConnectionBuilder().WithUrl($"{host.ClientUrl}/clientshub?clientID=tim").Build();
        withholding.On<System.Text.Json.JsonElement>("SendAccessToken", command => nonces.Enqueue(command.GetProperty("nonce").GetString()));
        await withholding.StartAsync();
        await Eventually(() => nonces.Count == 1);
        var options = host.ClientServices.GetRequiredService<Microsoft.Extensions.Options.IOptionsMonitor<Options.SpoolerApiOptions>>();
        var local = Path.Combine(host.ClientFolder, "configuration", "local.json");
        var original = File.ReadAllText(local);
        try
        {
            var retrieving = host.ClientServices.GetRequiredService<IClientService>().RetrieveToken("tim", false, CancellationToken.None);
            await Eventually(() => nonces.Count == 2);
            var pending = nonces.Last();
            var shortened = JsonNode.Parse(original)!;
            shortened["SpoolerApiOptions"] = new JsonObject { ["UserAuthenticationTimeout"] = "00:00:00.001" };
            File.WriteAllText(local, shortened.ToJsonString());
            await Eventually(() => options.CurrentValue.UserAuthenticationTimeout < TimeSpan.FromSeconds(1));

            await host.SendToken(pending);

            Assert.Null(await retrieving.WaitAsync(TimeSpan.FromSeconds(30)));
        }
        finally
        {
            File.WriteAllText(local, original);
            await Eventually(() => options.CurrentValue.UserAuthenticationTimeout > TimeSpan.FromSeconds(1));
            // Its disconnect event ends before the next test, whose own disconnect event would otherwise overlap it.
            await withholding.DisposeAsync();
            await Eventually(() => File.Exists(host.Disconnected) && File.ReadAllLines(host.Disconnected).Contains("tim: "));
        }
    }
}

[Collection(nameof(OfflineClientCollection))]
public class OfflineClientTests
{
    private readonly OfflineClientFixture host;

    public OfflineClientTests(OfflineClientFixture host) => this.host = host;

    [Fact]
    public async Task JobReceivedWhileTheJobServiceIsUnreachableIsKeptForEmergencyPrint()
    {
        var title = "Offline " + Guid.NewGuid();
        var payload = Encoding.ASCII.GetBytes("%!PS\nshowpage\n");

        await new global::LprSender.LprSender(NullLoggerFactory.Instance, "127.0.0.1", host.ClientLprPort)
            .Send(UserName, "secure", "job.ps", title, new MemoryStream(payload), payload.Length);

        System.Text.Json.JsonElement shown = default;
        await Eventually(() => host.Notifications.TryGetValue("ShowEmergencyPrint", out var received)
            && received.Any(n => (shown = n).GetProperty("jobTitle").GetString() == title));
        var job = await host.ClientServices.GetRequiredService<IJobStore>().GetJobInfo(shown.GetProperty("jobId").GetGuid(), CancellationToken.None);
        Assert.True(job!.NeedsSynchronization);
        Assert.Equal(UserName, job.ReceivedUserName);
    }

    [Fact]
    public async Task ManuallySelectedSiteServerIsWrittenToTheLocalConfiguration()
    {
        async Task<HttpStatusCode> Select(string alias) => (await host.Http.PutAsync($"{host.ClientUrl}/configuration/site-server",
            new StringContent(new JsonObject { ["siteServerAlias"] = alias }.ToJsonString(), Encoding.UTF8, "application/json"))).StatusCode;

        Assert.Equal(HttpStatusCode.BadRequest, await Select("elsewhere"));
        Assert.Equal(HttpStatusCode.NoContent, await Select("site"));
        var local = JsonNode.Parse(await File.ReadAllTextAsync(Path.Combine(host.ClientFolder, "configuration", "local.json")))!;
        Assert.Equal("site", (string)local["SiteServerOptions"]!["SelectedSiteServerAlias"]);
    }
}
