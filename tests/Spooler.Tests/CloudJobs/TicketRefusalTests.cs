using System.IO.Abstractions;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Rest;
using Spooler.JobServiceCommunication;
using Spooler.JobServiceCommunication.Extensions;
using Spooler.Options;
using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;
using Xunit;

namespace Spooler.Tests.CloudJobs;

/// <summary>
/// The job service client as the spooler's startup registers it (its site server selection reads
/// local.json in the fixture's working folder), against a job service that refuses every ticket.
/// </summary>
[Collection(nameof(CloudJobsCollection))]
public class TicketRefusalTests
{
    [Fact]
    public async Task TicketRefusedByTheJobServiceFailsWithoutRetrying()
    {
        await using var refusing = WebApplication.Create(new[] { "--urls=http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
        refusing.MapPost("/jobs", () => Results.StatusCode(StatusCodes.Status403Forbidden));
        await refusing.StartAsync();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["SiteServerOptions:SiteServers:0:Scheme"] = "http",
            ["SiteServerOptions:SiteServers:0:Host"] = "127.0.0.1",
            ["SiteServerOptions:SiteServers:0:JobServicePort"] = new Uri(refusing.Urls.Single()).Port.ToString(),
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IFileSystem, FileSystem>();
        services.ConfigureOptionsUpdatedMonitor<SiteServerOptions>(configuration.GetSection("SiteServerOptions"));
        services.InstallJobServiceClient(global::Spooler.Options.SpoolerMode.Server, SiteServerSelectionStrategy.Random);
        await using var provider = services.BuildServiceProvider();
        var ticket = new JobTicket(Guid.NewGuid(), Guid.NewGuid(), "report.ps", "alice", "secure", 42, "127.0.0.1", new JobProperties(new List<JobLanguage>()));

        var refusal = await Assert.ThrowsAsync<HttpOperationException>(() =>
            provider.GetRequiredService<IJobService>().SendJobTicket(ticket, "token").WaitAsync(TimeSpan.FromSeconds(30)));

        Assert.Equal(HttpStatusCode.Forbidden, refusal.Response.StatusCode);
    }
}
