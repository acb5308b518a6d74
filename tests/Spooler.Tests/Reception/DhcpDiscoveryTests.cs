using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Spooler.Configuration;
using Spooler.Configuration.Remote.Dhcp;
using Spooler.Options;
using Xunit;

namespace Spooler.Tests.Reception;

/// <summary>
/// DHCP discovery of site servers against Debian's dnsmasq, which runs in a network namespace of its
/// own behind a veth pair. The rules keep the discovery on the veth, so nothing reaches a real network.
/// </summary>
public sealed class DhcpDiscoveryTests : IDisposable
{
    private readonly string suffix = Guid.NewGuid().ToString("N")[..6];
    private Process dnsmasq;
    private bool created;

    private string Namespace => "rcpt-" + suffix;
    private string HostVeth => "rh" + suffix;

    [SkippableFact]
    public void DnsmasqAnnouncesTheSiteServersAndARuleDeniesOne()
    {
        Skip.IfNot(Environment.UserName == "root" && File.Exists("/usr/sbin/dnsmasq") && File.Exists("/usr/sbin/ip"),
            "needs root, dnsmasq and iproute2");
        Ip($"netns add {Namespace}");
        created = true;
        Ip($"link add {HostVeth} type veth peer name rd{suffix} netns {Namespace}");
        Ip($"addr add 10.213.7.2/24 dev {HostVeth}");
        Ip($"link set {HostVeth} up");
        Ip($"-n {Namespace} addr add 10.213.7.1/24 dev rd{suffix}");
        Ip($"-n {Namespace} link set rd{suffix} up");
        dnsmasq = Process.Start(new ProcessStartInfo("/usr/sbin/ip",
            $"netns exec {Namespace} /usr/sbin/dnsmasq --no-daemon --port=0 --bind-interfaces --interface=rd{suffix} --dhcp-range=10.213.7.0,static " +
            "--dhcp-option=9,10.213.7.1,10.213.7.50 --no-resolv --no-hosts --leasefile-ro --pid-file=")
        {
            RedirectStandardError = true,
        })!;
        while (dnsmasq.StandardError.ReadLine() is { } line && !line.Contains("DHCP, sockets bound exclusively"))
        {
        }

        // As Program registers it before the host is built.
        TypeDescriptor.AddAttributes(typeof(IPAddress), new TypeConverterAttribute(typeof(IpAddressTypeConverter)));
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["DhcpDiscoveryOptions:Enabled"] = "true",
            ["DhcpDiscoveryOptions:Timeout"] = "00:00:05",
            ["DhcpDiscoveryOptions:FilterRules:0:Name"] = "not the printer",
            ["DhcpDiscoveryOptions:FilterRules:0:MatchSiteServerAddress:Address"] = "10.213.7.50",
            ["DhcpDiscoveryOptions:FilterRules:0:Action"] = "Deny",
            ["DhcpDiscoveryOptions:FilterRules:1:MatchInterfaceName"] = HostVeth,
            ["DhcpDiscoveryOptions:FilterRules:1:Action"] = "Allow",
            ["DhcpDiscoveryOptions:FilterRules:2:Name"] = "no other interface",
            ["DhcpDiscoveryOptions:FilterRules:2:Action"] = "Deny",
        }).Build();

        var discovered = new ConfigurationBuilder()
            .Add(new DhcpDiscoveryConfigurationSource(configuration, NullLoggerFactory.Instance, new ConfigurationLoadFailedNotifier()))
            .Build()
            .GetSection("SiteServerOptions:DiscoveredSiteServers");

        Assert.Equal(new[] { "10.213.7.1" }, discovered.GetChildren().Select(server => server["Host"]));
        Assert.Equal("5000", discovered["0:JobServicePort"]);
    }

    [Fact]
    public void PadOptionsBeforeTheLprServerOptionAreSkipped()
    {
        var packet = new byte[240].Concat(new byte[] { 0, 0, 9, 4, 10, 213, 7, 1, 255 }).ToArray();
        new byte[] { 99, 130, 83, 99 }.CopyTo(packet, 236);

        var options = DhcpPacket.Parse(packet).Options;

        Assert.Equal(new DhcpOption(9, new byte[] { 10, 213, 7, 1 }), Assert.Single(options));
    }

    public void Dispose()
    {
        if (dnsmasq is { HasExited: false })
        {
            dnsmasq.Kill(entireProcessTree: true);
        }

        if (created)
        {
            Process.Start("/usr/sbin/ip", $"netns del {Namespace}")!.WaitForExit();
        }
    }

    private static void Ip(string arguments)
    {
        using var ip = Process.Start("/usr/sbin/ip", arguments)!;
        ip.WaitForExit();
        Assert.Equal(0, ip.ExitCode);
    }
}
