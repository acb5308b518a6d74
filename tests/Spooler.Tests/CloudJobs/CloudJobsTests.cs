using System.Net;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Xunit;
using static Spooler.Tests.TestHelpers;

namespace Spooler.Tests.CloudJobs;

[Collection(nameof(CloudJobsCollection))]
public class CloudJobsTests
{
    private readonly CloudJobsFixture host;

    public CloudJobsTests(CloudJobsFixture host) => this.host = host;

    [Fact]
    public async Task SiteServerNamedInTheRemoteConfigurationIsSelected()
    {
        var request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{host.HttpPort}/configuration");
        request.Headers.Authorization = await host.Bearer("alice");

        var configuration = JsonNode.Parse(await (await host.Http.SendAsync(request)).Content.ReadAsStringAsync())!;

        Assert.Equal("from-job-service", (string)configuration["siteServerAlias"]);
        Assert.Contains("from-job-service", File.ReadAllText(Path.Combine(host.Folder, "configuration", "cached.json")));
    }

    [Fact]
    public async Task LprJobWhoseDataEndsBeforeItsDeclaredSizeIsNotAcknowledged()
    {
        using var client = new System.Net.Sockets.TcpClient("127.0.0.1", host.LprPort);
        var stream = client.GetStream();
        async Task Send(string text)
        {
            await stream.WriteAsync(System.Text.Encoding.ASCII.GetBytes(text));
            Assert.Equal(0, stream.ReadByte());
        }
        var control = "Hhost\nPalice\nJshort\nldfA001host\n";
        await Send("\u0002secure\n");
        await Send($"\u0002{control.Length} cfA001host\n");
        await Send(control + "\0");
        await Send("\u0003100 dfA001host\n");
        // 14 of the 100 declared bytes, then the sender closes its side.
        await stream.WriteAsync(System.Text.Encoding.ASCII.GetBytes("%!PS\nshowpage\n"));
        client.Client.Shutdown(System.Net.Sockets.SocketShutdown.Send);

        int read;
        try
        {
            read = await stream.ReadAsync(new byte[1]).AsTask().WaitAsync(TimeSpan.FromSeconds(10));
        }
        catch (IOException)
        {
            read = 0;
        }

        Assert.Equal(0, read);
    }

    [Fact]
    public async Task LprJobEndsAsATicketAtTheJobService()
    {
        var jobId = await host.SendLprJob("alice");

        var ticket = host.Received.Tickets[jobId];
        Assert.Equal("alice", (string)ticket["owner"]);
        Assert.Equal("secure", (string)ticket["queueName"]);
        Assert.Equal(CloudJobsFixture.SpoolerId, (string)ticket["spoolerId"]);
    }

    [Fact]
    public async Task DeleteJobsCommandRemovesTheJobFromTheStore()
    {
        var jobId = await host.SendLprJob("bob");
        Assert.True(File.Exists(Path.Combine(host.JobStore, jobId + ".job")));

        var response = await host.SendCommand("DeleteJobs", new { jobIds = new[] { jobId } });

        Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
        await Eventually(() => !Directory.EnumerateFiles(host.JobStore, jobId + ".*").Any());
    }

    [Fact]
    public async Task PrintJobsCommandPrintsAndReportsEachStatusToThePrintSession()
    {
        var jobId = await host.SendLprJob("carol");
        using var printer = await PrinterStandIn.Start("raw");
        var printSessionId = Guid.NewGuid();

        await host.SendCommand("PrintJobs", new
        {
            printSessionId,
            printTickets = new[] { new { jobId } },
            device = new { id = 7, printingEndpoint = $"raw://127.0.0.1:{printer.Port}", jobEncoding = "utf-8", vendor = "Xerox" },
            user = new { username = "carol", displayName = "Carol" },
        });

        Assert.Contains("showpage", System.Text.Encoding.ASCII.GetString(await printer.Received(".data")));
        await Eventually(() => host.Received.PrintSessions.TryGetValue(printSessionId.ToString(), out var updates) && updates.Count == 2);
        var statuses = host.Received.PrintSessions[printSessionId.ToString()].Select(update => (string)update["printJobStatuses"]![0]!["status"]);
        Assert.Equal(new[] { "Processing", "Printed" }, statuses);
    }

    [Fact]
    public async Task StatusReportArrivesWithTheStoredJobs()
    {
        var jobId = await host.SendLprJob("dave");

        await Eventually(() => host.Received.Statuses.TryGetValue(CloudJobsFixture.SpoolerId, out var reports)
            && reports.ToList().Any(report => report["jobIds"]!.AsArray().Any(id => (string)id == jobId.ToString())));
    }

    [Fact]
    public async Task TerminalCardIsExchangedAtTheJobServiceForTheOwnersJobData()
    {
        var jobId = await host.SendLprJob("alice");

        var owner = await Download(jobId, "CardPlain 1234");
        var ownerByPin = await Download(jobId, "Pin " + Convert.ToBase64String("alice"u8.ToArray()));
        var stranger = await Download(jobId, "CardPlain 9999");

        Assert.Equal(HttpStatusCode.OK, owner.StatusCode);
        Assert.Equal(HttpStatusCode.OK, ownerByPin.StatusCode);
        Assert.StartsWith("%!PS", await owner.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, stranger.StatusCode);
    }

    [Fact]
    public async Task JobRouteWithoutAControllerIsForwardedToTheJobService()
    {
        var jobId = await host.SendLprJob("erin");

        var ticket = JsonNode.Parse(await host.Http.GetStringAsync($"http://127.0.0.1:{host.HttpPort}/jobs/{jobId}"))!;

        Assert.Equal("erin", (string)ticket["owner"]);
    }

    private Task<HttpResponseMessage> Download(Guid jobId, string authorization)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{host.HttpPort}/jobs/{jobId}/data");
        request.Headers.Authorization = AuthenticationHeaderValue.Parse(authorization);
        return host.Http.SendAsync(request);
    }
}
