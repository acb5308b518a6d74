using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Spooler.JobDelivery.Core;
using Spooler.JobReception.Ipp;
using Spooler.Options;
using Spooler.ParserProcessWrapper;

namespace Spooler.Tests.Jobs;

/// <summary>
/// The spooler's delivery services registered as its startup does, with options from an in-memory
/// configuration.
/// </summary>
internal static class JobTestHost
{
    public static ServiceProvider Services(params (string Key, string Value)[] settings)
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(settings.Select(s => new KeyValuePair<string, string?>(s.Key, s.Value)))
            .Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.ConfigureOptionsUpdatedMonitor<SpoolerOptions>(configuration.GetSection("SpoolerOptions"));
        services.ConfigureOptionsUpdatedMonitor<JobDeliveryOptions>(configuration.GetSection("JobDeliveryOptions"));
        services.ConfigureOptionsUpdatedMonitor<JobReceivingOptions>(configuration.GetSection("JobReceivingOptions"));
        services.InstallJobAnalysis();
        services.InstallJobDeliverer();
        services.AddAutoMapper(typeof(FinishingOptionsMappingProfile));
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// A printer's LPR side (RFC 1179): acknowledges each subcommand and returns the queue, the
    /// control file and the data file (without the terminating zero).
    /// </summary>
    public static async Task<(string Queue, string ControlFile, byte[] Data)> ReceiveLpr(TcpListener listener)
    {
        using var client = await listener.AcceptTcpClientAsync();
        var stream = client.GetStream();
        var queue = (await ReadLine(stream))[1..];
        stream.WriteByte(0);
        var controlHeader = await ReadLine(stream);
        stream.WriteByte(0);
        var controlFile = new byte[int.Parse(controlHeader[1..].Split(' ')[0]) + 1];
        await stream.ReadExactlyAsync(controlFile);
        stream.WriteByte(0);
        await ReadLine(stream);
        stream.WriteByte(0);
        using var data = new MemoryStream();
        await stream.CopyToAsync(data);
        return (queue, Encoding.UTF8.GetString(controlFile, 0, controlFile.Length - 1), data.ToArray()[..^1]);
    }

    /// <summary>A printer's raw port: everything received until the sender shuts down.</summary>
    public static async Task<byte[]> ReceiveRaw(TcpListener listener)
    {
        using var client = await listener.AcceptTcpClientAsync();
        using var data = new MemoryStream();
        await client.GetStream().CopyToAsync(data);
        return data.ToArray();
    }

    public static TcpListener Listen()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return listener;
    }

    public static int Port(this TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

    private static async Task<string> ReadLine(NetworkStream stream)
    {
        var bytes = new List<byte>();
        var one = new byte[1];
        while (await stream.ReadAsync(one) == 1 && one[0] != '\n')
        {
            bytes.Add(one[0]);
        }
        return Encoding.UTF8.GetString(bytes.ToArray());
    }
}
