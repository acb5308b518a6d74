using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Spooler.Queues.Management;
using Spooler.Tests.Spooler;
using Xunit;
using static Spooler.Tests.TestHelpers;

namespace Spooler.Tests.Reception;

/// <summary>The running spooler's queue manager against Debian's CUPS, with queues on the spooler's IPP port.</summary>
[Collection(nameof(SpoolerHostCollection))]
public class QueueManagementTests
{
    private readonly SpoolerHostFixture host;

    public QueueManagementTests(SpoolerHostFixture host) => this.host = host;

    [SkippableFact]
    public async Task DeployedQueueIsListedByCupsAndGoneAfterDeletion()
    {
        Skip.IfNot(CupsRunning(), "CUPS (Debian package cups) is not running");
        var queues = host.Services.GetRequiredService<IQueueManager>();
        var user = "recept" + Guid.NewGuid().ToString("N")[..6];
        var ippPort = (int)JsonNode.Parse(File.ReadAllText(Path.Combine(host.Folder, "configuration", "local.json")))!["JobReceivingOptions"]!["IppPort"]!;

        Assert.True(await queues.DeployPrintQueue(user, new PrintQueueDescriptor { QueueName = "secure", DisplayName = "Secure print" }, default));

        Assert.Contains($"device for Q-{user}-secure: ipp://localhost:{ippPort}/secure", Run("lpstat", "-v"));
        var deployed = Assert.Single(await queues.GetDeployedPrintQueues(user, default));
        Assert.Equal(("secure", "Secure print"), (deployed.QueueName, deployed.DisplayName));
        await TestHelpers.CupsQueueMade($"Q-{user}-secure");
        Assert.True(await queues.DeleteDeployedPrintQueue(user, "secure", default));
        Assert.False(await queues.IsPrintQueueDeployed(user, "secure", default));
    }
}
