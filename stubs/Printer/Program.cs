// STAND-IN: a network printer, a device that can't be had here. It listens on 127.0.0.1 for
// RFC 1179 "receive a printer job" (LPR) and for raw TCP jobs (port 9100 style), and writes each
// job it receives to a folder instead of printing it: LPR jobs as lpr-{n}-{queue}.control and
// lpr-{n}-{queue}.data, raw jobs as raw-{n}-{port}.data. It prints nothing and reports no status.
// Usage: Printer.StandIn --out <folder> [--lpr <port>]... [--raw <port>]...
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Printer.StandIn;

public static class PrinterStandIn
{
    private static int jobCount;

    public static async Task<int> Main(string[] args)
    {
        string folder = "printed";
        var ports = new List<(int Port, Func<NetworkStream, int, Task> Receive)>();
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--out":
                    folder = args[i + 1];
                    break;
                case "--lpr":
                    ports.Add((int.Parse(args[i + 1]), ReceiveLpr));
                    break;
                case "--raw":
                    ports.Add((int.Parse(args[i + 1]), ReceiveRaw));
                    break;
                default:
                    Console.Error.WriteLine($"Unknown option {args[i]}");
                    return 2;
            }
        }
        if (ports.Count == 0)
        {
            Console.Error.WriteLine("Usage: Printer.StandIn --out <folder> [--lpr <port>]... [--raw <port>]...");
            return 2;
        }
        Directory.CreateDirectory(folder);
        Folder = Path.GetFullPath(folder);
        await Task.WhenAll(ports.Select(p => Listen(p.Port, p.Receive)));
        return 0;
    }

    private static string Folder { get; set; } = "";

    private static async Task Listen(int port, Func<NetworkStream, int, Task> receive)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"Listening on 127.0.0.1:{port} ({receive.Method.Name})");
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(async () =>
            {
                using (client)
                {
                    try
                    {
                        await receive(client.GetStream(), port);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine($"127.0.0.1:{port}: {e.Message}");
                    }
                }
            });
        }
    }

    /// <summary>A raw job is every byte received until the sender shuts its side down.</summary>
    private static async Task ReceiveRaw(NetworkStream stream, int port)
    {
        using var data = new MemoryStream();
        await stream.CopyToAsync(data);
        Save($"raw-{Interlocked.Increment(ref jobCount)}-{port}.data", data.ToArray());
    }

    /// <summary>
    /// RFC 1179 section 5.2: "\x02queue\n", then the subcommands 02 (control file) and 03 (data
    /// file), each "count name\n", acknowledged with a zero byte, followed by count bytes and a
    /// zero byte, also acknowledged. A sender that does not know the length may announce more and
    /// close the connection after the data and its zero byte.
    /// </summary>
    private static async Task ReceiveLpr(NetworkStream stream, int port)
    {
        var command = await ReadLine(stream);
        if (command is not { Length: > 0 } || command[0] != 2)
        {
            stream.WriteByte(1);
            return;
        }
        var queue = command[1..].Trim();
        stream.WriteByte(0);
        var name = $"lpr-{Interlocked.Increment(ref jobCount)}-{string.Concat(queue.Split(Path.GetInvalidFileNameChars()))}";
        while (await ReadLine(stream) is { Length: > 0 } subcommand)
        {
            if (subcommand[0] == 1)
            {
                Console.WriteLine($"{name}: aborted by the sender");
                stream.WriteByte(0);
                return;
            }
            var count = long.Parse(subcommand[1..].Split(' ')[0]);
            stream.WriteByte(0);
            var content = await ReadFile(stream, count);
            Save(name + (subcommand[0] == 2 ? ".control" : ".data"), content);
            stream.WriteByte(0);
        }
    }

    private static async Task<byte[]> ReadFile(NetworkStream stream, long count)
    {
        using var content = new MemoryStream();
        var buffer = new byte[81920];
        // count bytes and the terminating zero, or less when the sender closes first
        while (content.Length <= count)
        {
            var read = await stream.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, count + 1 - content.Length)));
            if (read == 0)
            {
                break;
            }
            content.Write(buffer, 0, read);
        }
        var bytes = content.ToArray();
        return bytes.Length > 0 && bytes[^1] == 0 ? bytes[..^1] : bytes;
    }

    private static async Task<string?> ReadLine(NetworkStream stream)
    {
        var line = new List<byte>();
        var one = new byte[1];
        while (await stream.ReadAsync(one) == 1)
        {
            if (one[0] == '\n')
            {
                return Encoding.UTF8.GetString(line.ToArray());
            }
            line.Add(one[0]);
        }
        return line.Count > 0 ? Encoding.UTF8.GetString(line.ToArray()) : null;
    }

    private static void Save(string name, byte[] content)
    {
        File.WriteAllBytes(Path.Combine(Folder, name), content);
        Console.WriteLine($"Received {name} ({content.Length} bytes)");
    }
}
