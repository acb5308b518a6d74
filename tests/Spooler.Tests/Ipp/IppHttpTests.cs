using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Ipp.Client;
using Ipp.Converter;
using Ipp.Core;
using Ipp.Core.Printers.Attributes;
using Ipp.Server.IppHandling;
using Xunit;

namespace Spooler.Tests.Ipp;

/// <summary>
/// IPP over HTTP on 127.0.0.1: the codec and 004's handler answer each POST, as the spooler's IPP
/// endpoint does.
/// </summary>
public sealed class IppHttpTests : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly IIppHandler handler = IppServerTests.CreateHandler();
    private IppMessage lastRequest;
    private byte[] lastData;

    public IppHttpTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        // ipptool names a loopback host "localhost" in its Host header.
        listener.Prefixes.Add($"http://localhost:{Port}/");
        listener.Start();
        _ = Serve();
    }

    private int Port { get; }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            var context = await listener.GetContextAsync();
            lastRequest = await IppMessage.Parse(context.Request.InputStream, false);
            var response = handler.HandleIpp(lastRequest);
            var data = new MemoryStream();
            await lastRequest.Data.CopyToAsync(data);
            lastData = data.ToArray();
            context.Response.ContentType = "application/ipp";
            await response.Serialize(context.Response.OutputStream);
            context.Response.Close();
        }
    }

    [Fact]
    public async Task ClientReadsThePrinterAttributesThatTheServerAnswers()
    {
        using var httpClient = new System.Net.Http.HttpClient();

        var attributes = await new IppClient(httpClient).GetPrinterAttributes($"http://127.0.0.1:{Port}/ipp/print");

        Assert.Equal(OperationId.GetPrinterAttributes, lastRequest.OperationId);
        Assert.Equal(PrinterState.Idle, attributes.PrinterState);
        Assert.True(attributes.PrinterIsAcceptingJobs);
        Assert.Contains(OperationId.CreateJob, attributes.OperationsSupported);
        Assert.Contains(FinishingsSupported.StapleTopLeft, attributes.FinishingsSupported);
        Assert.True(attributes.SidesSupported);
        Assert.Equal(0, attributes.QueuedJobCount);
    }

    [SkippableFact]
    public async Task PrintJobFromIpptoolIsParsedAndAnswered()
    {
        const string ipptool = "/usr/bin/ipptool";
        const string testFile = "/usr/share/cups/ipptool/print-job-media-col.test";
        Skip.IfNot(File.Exists(ipptool) && File.Exists(testFile), "ipptool (Debian package cups-ipp-utils) is not installed");
        var document = Path.GetTempFileName();
        await File.WriteAllTextAsync(document, "%PDF-1.4 test document");

        var run = Process.Start(new ProcessStartInfo(ipptool, $"-T 10 -t -f {document} ipp://127.0.0.1:{Port}/ipp/print {testFile}")
        {
            RedirectStandardOutput = true,
        })!;
        var report = await run.StandardOutput.ReadToEndAsync();
        await run.WaitForExitAsync();
        File.Delete(document);

        Assert.True(run.ExitCode == 0, report);
        Assert.Equal(OperationId.PrintJob, lastRequest.OperationId);
        var mediaSize = lastRequest.JobAttributes.Collections.Single(c => c.Name == "media-col").IppCollections.Single();
        Assert.Equal(new[] { "x-dimension", "y-dimension" }, mediaSize.Attributes.Select(a => a.Name));
        Assert.Equal("%PDF-1.4 test document", System.Text.Encoding.ASCII.GetString(lastData));
    }

    public void Dispose() => listener.Close();
}
