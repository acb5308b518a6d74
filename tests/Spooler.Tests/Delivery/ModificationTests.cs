using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Spooler.Domain;
using Spooler.JobDelivery.Core;
using Spooler.JobServiceCommunication.Commands.Handling;
using Spooler.Tests.Jobs;
using Xunit;
using Service = WelsaRio.Api.JobService.Models;

namespace Spooler.Tests.Delivery;

public class ModificationTests
{
    private const string Pcl = "\u001bE\u001b&l0OHello\u000c\u001bE";

    [Fact]
    public async Task XeroxJobGetsAnXcptTicketAfterItsFirstPjlLineAndTheXeroxAccountingComments()
    {
        using var printer = await PrinterStandIn.Start("raw");
        await using var services = JobTestHost.Services();
        var info = new JobInfo2D { Id = Guid.NewGuid(), Title = "report" };
        info.Properties.JobLanguages = new List<JobLanguage> { JobLanguage.Pjl, JobLanguage.Pcl };
        var request = new PrintRequest(
            new PrintJob("job-1", info.Id, "report", Guid.NewGuid(), new FinishingOptions(Stapling: Stapling.TopLeftOneStaple)),
            new User("alice", null),
            new Printer("127.0.0.1", printer.Port, PrinterVendor.Xerox, DeliveryMethod.Raw, false, "utf-8", null, new[] { Tag.XcptXerox }));
        var job = "\u001b%-12345X@PJL JOB NAME=\"driver\"\n@PJL SET COPIES=1\n@PJL ENTER LANGUAGE=PCL\n" + Pcl + "\u001b%-12345X";

        var attempt = await services.GetRequiredService<IJobDeliverer>().Print(request, new Job(info, new MemoryStream(Encoding.UTF8.GetBytes(job))));
        var result = await attempt.Printing;
        var printed = Encoding.UTF8.GetString(await printer.Received(".data"));

        Assert.Equal(ResultCode.Success, result.ResultCode);
        Assert.StartsWith("\u001b%-12345X@PJL JOB NAME=\"driver\"\n@PJL XCPT <?xml", printed);
        Assert.Single(printed.Split("@PJL JOB")[1..]);
        Assert.Contains("@PJL XCPT <job-originating-user-name syntax=\"name\" xml:space=\"preserve\">alice</job-originating-user-name>\n", printed);
        Assert.Contains("@PJL XCPT <finishings syntax=\"1setOf\"><value syntax=\"enum\">20</value></finishings>\n", printed);
        Assert.Contains("@PJL XCPT </xpif>\n@PJL SET COPIES=1\n", printed);
        Assert.Contains("@PJL COMMENT OID_ATT_ACCOUNTING_INFORMATION_AVP \"XRX_USERID,alice\";\n", printed);
        Assert.EndsWith("@PJL ENTER LANGUAGE=PCL\n" + Pcl + "\u001b%-12345X", printed);
    }

    [Fact]
    public void PrintTicketFinishingOptionsAndDeviceEncodingReachThePrintRequest()
    {
        var ticket = new Service.PrintTicket(Guid.NewGuid(), sides: Service.Sides.TwoSidedLongEdge, copies: 2,
            advancedFinishingOptions: new Service.AdvancedFinishingOptions(Service.Stapling.TopLeftOneStaple,
                Service.Punching.LeftTwoHoles, Service.Folding.ZShaped,
                Service.Binding.Left));
        var info = new JobInfo2D { Id = ticket.JobId, Title = "report" };

        var request = ticket.ToPrintRequest(info, new Uri("lpr://127.0.0.1:5515/secure"), Encoding.Latin1, Service.DeviceVendor.HP,
            new Service.User("alice", "Alice"));

        Assert.Equal(new FinishingOptions(Side: SideFinishingOption.DuplexLongEdge, CopiesCount: 2, Stapling: Stapling.TopLeftOneStaple,
            Punching: Punching.LeftTwoHoles, Folding: Folding.ZShaped, Binding: Binding.Left), request.PrintJob.FinishingOptions);
        Assert.Equal((DeliveryMethod.Lpr, 5515, "secure", PrinterVendor.HP), (request.Printer.DeliveryMethod, request.Printer.Port,
            request.Printer.PrintQueue, request.Printer.Vendor));
        Assert.Equal("iso-8859-1", request.Printer.JobEncoding.WebName);
    }

    [Fact]
    public void AMonochromePrintTicketForcesBlackAndWhite()
    {
        var ticket = new Service.PrintTicket(Guid.NewGuid(), printColorMode: Service.PrintColorMode.Monochrome);

        var request = ticket.ToPrintRequest(new JobInfo2D { Id = ticket.JobId, Title = "report" }, new Uri("lpr://127.0.0.1:5515/secure"),
            Encoding.Latin1, Service.DeviceVendor.HP, new Service.User("alice", "Alice"));

        Assert.True(request.PrintJob.FinishingOptions.ForceBw);
    }
}
