using System.Diagnostics;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Spooler.Domain;
using Spooler.JobDelivery.Core;
using Spooler.Tests.Jobs;
using Xunit;
using static Spooler.Tests.TestHelpers;

namespace Spooler.Tests.Delivery;

/// <summary>
/// Debian's ippeveprinter (package cups-ipp-utils) on a free port of 127.0.0.1: an IPP printer
/// that serves IPP and, on the same port, IPPS with a self-signed certificate. It keeps each
/// document it gets in its spool folder and completes the job at once (its print command is
/// /bin/true). It needs a D-Bus system bus; with "-r off" it registers nothing over DNS-SD.
/// </summary>
public sealed class IppPrinterFixture : IAsyncLifetime
{
    public static readonly string Tool = new[] { Environment.GetEnvironmentVariable("PATH") ?? "", "/usr/sbin:/usr/bin" }
        .SelectMany(paths => paths.Split(':'))
        .Select(folder => Path.Combine(folder, "ippeveprinter"))
        .FirstOrDefault(File.Exists);

    private Process printer;

    public async Task InitializeAsync()
    {
        if (Tool == null)
        {
            return;
        }

        Directory.CreateDirectory(Folder);
        printer = Process.Start(new ProcessStartInfo(Tool,
            $"-p {Port} -n localhost -r off -c /bin/true -k -d {Folder} -K {Folder} -f application/octet-stream,application/postscript Spooler.Tests")
        {
            RedirectStandardError = true,
        })!;
        await Eventually(() => printer.HasExited || Listening(Port));
        if (printer.HasExited)
        {
            throw new InvalidOperationException("ippeveprinter did not start: " + printer.StandardError.ReadToEnd());
        }
    }

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "ippeveprinter-" + Guid.NewGuid());
    public int Port { get; } = FreePort();

    public Task DisposeAsync()
    {
        if (printer != null)
        {
            Stop(printer);
            Directory.Delete(Folder, recursive: true);
        }

        return Task.CompletedTask;
    }
}

public class IppDeliveryTests : IClassFixture<IppPrinterFixture>
{
    private readonly IppPrinterFixture printer;

    public IppDeliveryTests(IppPrinterFixture printer) => this.printer = printer;

    [SkippableTheory]
    [InlineData(DeliveryMethod.Ipp)]
    [InlineData(DeliveryMethod.Ipps)]
    public async Task JobIsPrintedOnAnIppPrinterAndMonitoredUntilItCompletes(DeliveryMethod method)
    {
        Skip.If(IppPrinterFixture.Tool == null, "ippeveprinter (package cups-ipp-utils) is not installed");
        await using var services = JobTestHost.Services(("JobDeliveryOptions:IppPrintShortMonitoringInterval", "00:00:00.1"),
            ("JobDeliveryOptions:IppPrintMonitoringInterval", "00:00:00.1"));
        var document = $"%!PS-Adobe-3.0\n%%Title: {method}\n%%EndComments\nshowpage\n%%EOF\n";
        var info = new JobInfo2D { Id = Guid.NewGuid(), Title = "report" };
        info.Properties.JobLanguages = new List<JobLanguage> { JobLanguage.PostScript };
        var request = new PrintRequest(new PrintJob("7", info.Id, "report", Guid.NewGuid(), new FinishingOptions()), new User("alice", null),
            new Printer("127.0.0.1", printer.Port, PrinterVendor.HP, method, false, "utf-8", "ipp/print", Array.Empty<Tag>()));

        var attempt = await services.GetRequiredService<IJobDeliverer>().Print(request, new Job(info, new MemoryStream(Encoding.ASCII.GetBytes(document))));
        var result = await attempt.Printing.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.True(attempt.IsPrinterAvailable);
        Assert.Equal(ResultCode.Success, result.ResultCode);
        Assert.Contains(Directory.GetFiles(printer.Folder, "*.ps"), file => File.ReadAllText(file) == document);
    }

    [SkippableFact]
    public async Task APrinterThatKeepsRefusingJobsIsGivenUpAfterTheMonitoringTimeout()
    {
        Skip.IfNot(CupsRunning(), "CUPS (Debian package cups) is not running");
        // A CUPS queue that rejects jobs stays idle and answers printer-is-accepting-jobs false.
        var queue = "Refusing" + Guid.NewGuid().ToString("N")[..6];
        Run("lpadmin", $"-p {queue} -v ipp://127.0.0.1:{printer.Port}/ipp/print -E");
        Run("cupsreject", queue);
        try
        {
            await using var services = JobTestHost.Services(("JobDeliveryOptions:IppPrintMonitoringInterval", "00:00:00.1"),
                ("JobDeliveryOptions:IppPrintMonitoringTimeout", "00:00:01"));
            var info = new JobInfo2D { Id = Guid.NewGuid(), Title = "report" };
            var request = new PrintRequest(new PrintJob("8", info.Id, "report", Guid.NewGuid(), new FinishingOptions()), new User("alice", null),
                new Printer("localhost", 631, PrinterVendor.HP, DeliveryMethod.Ipp, false, "utf-8", $"printers/{queue}", Array.Empty<Tag>()));

            var attempt = await services.GetRequiredService<IJobDeliverer>().Print(request, new Job(info, new MemoryStream(Encoding.ASCII.GetBytes("%!PS\nshowpage\n"))))
                .WaitAsync(TimeSpan.FromSeconds(30));

            Assert.False(attempt.IsPrinterAvailable);
            Assert.Equal(ResultCode.TryAgain, (await attempt.Printing).ResultCode);
        }
        finally
        {
            Run("lpadmin", $"-x {queue}");
        }
    }
}
