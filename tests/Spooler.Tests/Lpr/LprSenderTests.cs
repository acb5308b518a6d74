using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Spooler.Tests.Lpr;

public class LprSenderTests
{
    [Fact]
    public async Task RefusedQueueFailsTheSend()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;

        // A printer that answers the "receive a printer job" line (RFC 1179) with a refusal.
        var refusing = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            while (stream.ReadByte() is not ('\n' or -1))
            {
            }
            stream.WriteByte(1);
        });
        var sender = new global::LprSender.LprSender(NullLoggerFactory.Instance, "127.0.0.1", port);
        await Assert.ThrowsAsync<IOException>(() => sender.Send("alice", "missing", "job.prn", "t", new MemoryStream(new byte[] { 1 }), 1));
        await refusing;
        listener.Stop();
    }
}
