using System.Net;
using System.Net.Sockets;
using System.Text;
using LprSender;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Spooler.Tests.Lpr;

public class LprSenderTests
{
    /// <summary>A minimal RFC 1179 receiver: answers each subcommand with the given byte and records what it got.</summary>
    private static async Task<(string queue, string controlFile, byte[] data)> Receive(TcpListener listener, byte queueAnswer = 0)
    {
        using var client = await listener.AcceptTcpClientAsync();
        var stream = client.GetStream();
        var queue = await ReadLine(stream);
        stream.WriteByte(queueAnswer);
        if (queueAnswer != 0)
        {
            return (queue, null, null);
        }

        var controlHeader = await ReadLine(stream);
        stream.WriteByte(0);
        var controlFile = Encoding.UTF8.GetString(await ReadExactly(stream, int.Parse(controlHeader[1..].Split(' ')[0]) + 1));
        stream.WriteByte(0);
        var dataHeader = await ReadLine(stream);
        stream.WriteByte(0);
        var data = await ReadExactly(stream, int.Parse(dataHeader[1..].Split(' ')[0]) + 1);
        stream.WriteByte(0);
        Assert.Equal('\x03', dataHeader[0]);
        Assert.Equal(0, data[^1]);
        Assert.Equal(0, controlFile[^1]);
        return (queue, controlFile[..^1], data[..^1]);
    }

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

    private static async Task<byte[]> ReadExactly(NetworkStream stream, int count)
    {
        var buffer = new byte[count];
        await stream.ReadExactlyAsync(buffer);
        return buffer;
    }

    [Fact]
    public async Task SendsReceiveJobControlFileAndDataFile()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var payload = Encoding.ASCII.GetBytes("\x1b%-12345X@PJL\r\nHello printer\x0c");

        var receiving = Receive(listener);
        await new global::LprSender.LprSender(NullLoggerFactory.Instance, "127.0.0.1", port)
            .Send("alice", "raw", "job.prn", "Quarterly report", new MemoryStream(payload), payload.Length);
        var (queue, controlFile, data) = await receiving;
        listener.Stop();

        Assert.Equal("\x02raw", queue);
        var lines = controlFile.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.StartsWith("H", lines[0]);
        Assert.Contains("Palice", lines);
        Assert.Contains("Njob.prn", lines);
        Assert.Contains("TQuarterly report", lines);
        Assert.Contains(lines, l => l.StartsWith("fdfA"));
        Assert.Equal(payload, data);
    }

    [Fact]
    public async Task RefusedQueueFailsTheSend()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;

        var receiving = Receive(listener, queueAnswer: 1);
        var sender = new global::LprSender.LprSender(NullLoggerFactory.Instance, "127.0.0.1", port);
        await Assert.ThrowsAsync<IOException>(() => sender.Send("alice", "missing", "job.prn", "t", new MemoryStream(new byte[] { 1 }), 1));
        await receiving;
        listener.Stop();
    }
}
