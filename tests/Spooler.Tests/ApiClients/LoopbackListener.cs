using System.Net;
using System.Net.Sockets;

namespace Spooler.Tests.ApiClients;

/// <summary>
/// An HTTP listener on 127.0.0.1 that hands each request to a handler returning status and body.
/// </summary>
internal sealed class LoopbackListener : IDisposable
{
    private readonly HttpListener listener = new();

    public LoopbackListener(Func<HttpListenerRequest, byte[], (int Status, byte[] Body)> handler)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(Url);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch { return; }
                using var body = new MemoryStream();
                await context.Request.InputStream.CopyToAsync(body);
                var (status, reply) = handler(context.Request, body.ToArray());
                context.Response.StatusCode = status;
                if (reply != null) await context.Response.OutputStream.WriteAsync(reply);
                context.Response.Close();
            }
        });
    }

    public string Url { get; }

    public void Dispose() => listener.Close();
}
