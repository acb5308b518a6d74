using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Spooler.Host;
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

    public static bool Listening(int port)
    {
        try
        {
            using var client = new TcpClient("127.0.0.1", port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public static async Task Eventually(Func<bool> condition)
    {
        for (var attempt = 0; !condition(); attempt++)
        {
            Assert.True(attempt < 300, "Timed out waiting for the condition");
            await Task.Delay(100);
        }
    }

    public static string Run(string command, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(command, arguments) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    public static bool CupsRunning() => File.Exists("/usr/sbin/lpadmin") && Run("lpstat", "-r").StartsWith("scheduler is running");

    /// <summary>
    /// Waits until CUPS has made the deployed queue's PPD, which it does in a thread of its own: a queue
    /// deleted before that can crash cupsd.
    /// </summary>
    public static Task CupsQueueMade(string queue) => Eventually(() => File.Exists($"/etc/cups/ppd/{queue}.ppd"));

    /// <summary>Starts a stand-in program built beside the tests; each line it prints goes to printed.</summary>
    public static Process StartStandIn(string name, Action<string> printed, params string[] arguments)
    {
        var process = new Process { StartInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, name), arguments) { RedirectStandardOutput = true } };
        process.OutputDataReceived += (_, line) =>
        {
            if (line.Data != null)
            {
                printed(line.Data);
            }
        };
        process.Start();
        process.BeginOutputReadLine();
        return process;
    }

    public static void Stop(Process process)
    {
        process.Kill();
        process.WaitForExit();
        process.Dispose();
    }
}

/// <summary>
/// The spooler started as Program starts it: the real bootstrapper in a working folder with a copy of the shipped
/// configuration, its local.json given free ports and the store and database in that folder, then edited by the caller.
/// </summary>
public sealed class TestSpooler : IAsyncDisposable
{
    private readonly string previousDirectory;
    private readonly string folder;
    private readonly SpoolerBootstrapper bootstrapper;
    private readonly Task running;

    private TestSpooler(string folder)
    {
        this.folder = folder;
        previousDirectory = Directory.GetCurrentDirectory();
        // The configuration paths are relative to the working directory, as in a real start.
        Directory.SetCurrentDirectory(folder);
        bootstrapper = new SpoolerBootstrapper();
        bootstrapper.InitializeWebHost();
        running = bootstrapper.Run();
    }

    public IServiceProvider Services => bootstrapper.SpoolerWebHost.Services;

    /// <summary>Starts a spooler in folder and waits until started() holds.</summary>
    public static async Task<TestSpooler> Start(string folder, Guid? id, Action<JsonNode> configure, Func<bool> started)
    {
        var configuration = Directory.CreateDirectory(Path.Combine(folder, "configuration")).FullName;
        foreach (var file in new[] { "logging.json", "local.json", "cached.json" })
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "configuration", file), Path.Combine(configuration, file));
        }

        Directory.CreateDirectory(Path.Combine(folder, "user-interface"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "user-interface", "index.html"), Path.Combine(folder, "user-interface", "index.html"));
        if (id != null)
        {
            File.WriteAllText(Path.Combine(configuration, "static.json"), new JsonObject { ["SpoolerOptions"] = new JsonObject { ["Guid"] = id.ToString() } }.ToJsonString());
        }

        var localPath = Path.Combine(configuration, "local.json");
        var local = JsonNode.Parse(File.ReadAllText(localPath))!;
        local["SpoolerOptions"]!["DatabaseDirectoryPath"] = folder;
        local["SpoolerOptions"]!["DeviceRepositoryPath"] = Path.Combine(folder, "Devices");
        local["JobReceivingOptions"]!["IppPort"] = TestHelpers.FreePort();
        local["JobReceivingOptions"]!["SQLPRPrt"] = TestHelpers.FreePort();
        local["JobStoreOptions"] = new JsonObject { ["Path"] = Path.Combine(folder, "JobStore") };
        configure(local);
        File.WriteAllText(localPath, local.ToJsonString());

        var spooler = new TestSpooler(folder);
        await TestHelpers.Eventually(() => spooler.running.IsCompleted || started());
        if (spooler.running.IsCompleted)
        {
            await spooler.running;
            throw new InvalidOperationException("The spooler stopped while starting");
        }

        return spooler;
    }

    /// <summary>Stops the spooler once, as Ctrl+C does (Run() then stops the host itself), and deletes its folder.</summary>
    public async ValueTask DisposeAsync()
    {
        Services.GetRequiredService<IHostApplicationLifetime>().StopApplication();
        await running;
        bootstrapper.Dispose();
        Directory.SetCurrentDirectory(previousDirectory);
        SqliteConnection.ClearAllPools();
        Directory.Delete(folder, recursive: true);
    }
}

/// <summary>
/// The printer stand-in (stubs/Printer) on a free port of 127.0.0.1, taking LPR or raw jobs into its own folder.
/// </summary>
public sealed class PrinterStandIn : IDisposable
{
    private readonly ConcurrentQueue<string> lines = new();
    private Process process;

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "printer-" + Guid.NewGuid());
    public int Port { get; } = TestHelpers.FreePort();

    /// <summary>Starts it with "lpr" or "raw" on Port.</summary>
    public static async Task<PrinterStandIn> Start(string protocol)
    {
        var printer = new PrinterStandIn();
        printer.process = TestHelpers.StartStandIn("Printer.StandIn", printer.lines.Enqueue, "--out", printer.Folder, "--" + protocol, printer.Port.ToString());
        await TestHelpers.Eventually(() => printer.lines.Any(line => line.StartsWith("Listening")));
        return printer;
    }

    /// <summary>The first file ending so that it has written, once written in full.</summary>
    public async Task<byte[]> Received(string ending)
    {
        string name = null;
        await TestHelpers.Eventually(() => (name = lines.Where(line => line.StartsWith("Received ")).Select(line => line.Split(' ')[1]).FirstOrDefault(n => n.EndsWith(ending))) != null);
        return File.ReadAllBytes(Path.Combine(Folder, name));
    }

    public void Dispose()
    {
        TestHelpers.Stop(process);
        Directory.Delete(Folder, recursive: true);
    }
}
