using System.IO.Abstractions;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Rest;
using Spooler.Configuration.SiteServerResolution.Selectors;
using Spooler.JobServiceCommunication;
using Spooler.JobServiceCommunication.Extensions;
using Spooler.Options;
using Spooler.Options.CloudServiceAccount;
using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;
using Xunit;

namespace Spooler.Tests.CloudJobs;

/// <summary>
/// The job service client and site server selection as the spooler's startup registers them (the
/// selection reads local.json in the fixture's working folder).
/// </summary>
[Collection(nameof(CloudJobsCollection))]
public class JobServiceClientInstallerTests
{
    [Fact]
    public void AnEncryptedPemClientCertificateLoadsWithItsPassword()
    {
        using var key = RSA.Create(2048);
        using var issued = new CertificateRequest("CN=spooler", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var options = new CertificateConfigurationOptions
        {
            Kind = CertificateConfigurationKind.EncryptedPem,
            EncryptedPem = new EncryptedPemConfigurationOptions
            {
                Certificate = issued.ExportCertificatePem(),
                Key = key.ExportEncryptedPkcs8PrivateKeyPem("secret", new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000)),
                Password = "secret",
            },
        };

        using var certificate = options.ToCertificate();

        Assert.True(certificate.HasPrivateKey);
    }

    [Fact]
    public async Task TicketRefusedByTheJobServiceFailsWithoutRetrying()
    {
        await using var refusing = WebApplication.Create(new[] { "--urls=http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
        refusing.MapPost("/jobs", () => Results.StatusCode(StatusCodes.Status403Forbidden));
        await refusing.StartAsync();
        await using var services = Services(SiteServerSelectionStrategy.Random, new Uri(refusing.Urls.Single()).Port);
        var ticket = new JobTicket(Guid.NewGuid(), Guid.NewGuid(), "report.ps", "alice", "secure", 42, "127.0.0.1", new JobProperties(new List<JobLanguage>()));

        var refusal = await Assert.ThrowsAsync<HttpOperationException>(() =>
            services.GetRequiredService<IJobService>().SendJobTicket(ticket, "token").WaitAsync(TimeSpan.FromSeconds(30)));

        Assert.Equal(HttpStatusCode.Forbidden, refusal.Response.StatusCode);
    }

    [Fact]
    public async Task LatencySelectionSkipsAnUnreachableSiteServer()
    {
        using var reachable = new TcpListener(IPAddress.Loopback, 0);
        reachable.Start();
        var reachablePort = ((IPEndPoint)reachable.LocalEndpoint).Port;
        await using var services = Services(SiteServerSelectionStrategy.Latency, TestHelpers.FreePort(), reachablePort);
        var selector = services.GetRequiredService<ISiteServerSelector>();

        var selected = await selector.Select(services.GetRequiredService<Microsoft.Extensions.Options.IOptions<SiteServerOptions>>().Value.AnySiteServers);

        Assert.Equal(reachablePort, selected.JobServicePort);
    }

    private static ServiceProvider Services(SiteServerSelectionStrategy strategy, params int[] ports)
    {
        var settings = new Dictionary<string, string?>();
        for (var i = 0; i < ports.Length; i++)
        {
            settings[$"SiteServerOptions:SiteServers:{i}:Scheme"] = "http";
            settings[$"SiteServerOptions:SiteServers:{i}:Host"] = "127.0.0.1";
            settings[$"SiteServerOptions:SiteServers:{i}:JobServicePort"] = ports[i].ToString();
        }

        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IFileSystem, FileSystem>();
        services.ConfigureOptionsUpdatedMonitor<SiteServerOptions>(configuration.GetSection("SiteServerOptions"));
        services.InstallJobServiceClient(global::Spooler.Options.SpoolerMode.Server, strategy);
        return services.BuildServiceProvider();
    }
}
