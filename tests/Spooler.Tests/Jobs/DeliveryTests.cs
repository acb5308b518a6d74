using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Spooler.Domain;
using Spooler.JobDelivery.Core;
using Xunit;

namespace Spooler.Tests.Jobs;

public class DeliveryTests
{
    private const string PclBody = "\x1bE\x1b&l0O Hello\x0c\x1bE";

    /// <summary>
    /// Simplex keeps the job with the header modifier rather than the native PCL/XPS modifier.
    /// </summary>
    private static (PrintRequest Request, Job Job) Request(int port, PrinterVendor vendor, DeliveryMethod method,
        string data, FinishingOptions finishingOptions, params JobLanguage[] languages)
    {
        var jobInfo = new JobInfo2D { Id = Guid.NewGuid(), Title = "report" };
        jobInfo.Properties.JobLanguages = languages.ToList();
        var printJob = new PrintJob("job-1", jobInfo.Id, "report", Guid.NewGuid(), finishingOptions);
        var printer = new Printer("127.0.0.1", port, vendor, method, false, "utf-8", "secure", Array.Empty<Tag>());
        return (new PrintRequest(printJob, new User("alice", null), printer),
            new Job(jobInfo, new MemoryStream(Encoding.UTF8.GetBytes(data))));
    }

    [Fact]
    public async Task LprDeliverySendsAnHpJobWithItsPjlHeaderRewrittenForTheUserAndStapling()
    {
        using var printer = await PrinterStandIn.Start("lpr");
        await using var services = JobTestHost.Services();
        var pjlJob = "\x1b%-12345X@PJL JOB\n@PJL SET USERNAME=\"driver\"\n@PJL ENTER LANGUAGE=PCL\n" + PclBody + "\x1b%-12345X";
        var (request, job) = Request(printer.Port, PrinterVendor.HP, DeliveryMethod.Lpr, pjlJob,
            new FinishingOptions(Side: SideFinishingOption.Simplex, Stapling: Stapling.TopLeftOneStaple), JobLanguage.Pjl, JobLanguage.Pcl);

        var attempt = await services.GetRequiredService<IJobDeliverer>().Print(request, job);
        var result = await attempt.Printing;

        Assert.Equal(ResultCode.Success, result.ResultCode);
        // The printer stand-in names each file after the queue.
        Assert.Contains("Palice\n", Encoding.UTF8.GetString(await printer.Received("-secure.control")));
        var text = Encoding.UTF8.GetString(await printer.Received("-secure.data"));
        Assert.StartsWith("\x1b%-12345X@PJL JOB\n", text);
        Assert.Contains("@PJL SET USERNAME=\"alice\"\n", text);
        Assert.DoesNotContain("driver", text);
        Assert.Contains("@PJL SET JOBNAME=\"job-1\"\n", text);
        Assert.Contains("@PJL SET PROCESSINGTYPE=\"STAPLING\"\n", text);
        Assert.Contains("@PJL SET PROCESSINGOPTION=\"LEFT_1PT_ANGLED\"\n", text);
        Assert.EndsWith("@PJL ENTER LANGUAGE=PCL\n" + PclBody + "\x1b%-12345X", text);
    }

    [Fact]
    public async Task RawDeliverySendsAJobWithoutPjlUnchanged()
    {
        using var printer = await PrinterStandIn.Start("raw");
        await using var services = JobTestHost.Services();
        var (request, job) = Request(printer.Port, PrinterVendor.HP, DeliveryMethod.Raw, PclBody,
            new FinishingOptions(Side: SideFinishingOption.Simplex, Stapling: Stapling.TopLeftOneStaple), JobLanguage.Pcl);

        var result = await (await services.GetRequiredService<IJobDeliverer>().Print(request, job)).Printing;

        Assert.Equal(ResultCode.Success, result.ResultCode);
        Assert.Equal(PclBody, Encoding.UTF8.GetString(await printer.Received(".data")));
    }

    [Fact]
    public async Task DeliveryToAPrinterThatRefusesTheConnectionFailsWithoutPrinting()
    {
        await using var services = JobTestHost.Services();
        var (request, job) = Request(TestHelpers.FreePort(), PrinterVendor.HP, DeliveryMethod.Raw, PclBody, new FinishingOptions(), JobLanguage.Pcl);

        var attempt = await services.GetRequiredService<IJobDeliverer>().Print(request, job);

        Assert.False(attempt.IsPrinterAvailable);
        Assert.Equal(ResultCode.ErrorSendingPrintJob, (await attempt.Printing).ResultCode);
    }
}
