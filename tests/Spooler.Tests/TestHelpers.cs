using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Spooler.Tests;

/// <summary>
/// Shared by the fixtures that start hosts and stand-ins on 127.0.0.1.
/// </summary>
public static class TestHelpers
{
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static async Task Eventually(Func<bool> condition)
    {
        for (var attempt = 0; !condition(); attempt++)
        {
            Assert.True(attempt < 300, "Timed out waiting for the condition");
            await Task.Delay(100);
        }
    }
}
