using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ipp.Converter;
using Ipp.Core;
using Ipp.Core.Helpers;
using Ipp.Server;
using Ipp.Server.IppHandling;
using Ipp.Server.JobRepository;
using Ipp.Server.Printers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace Spooler.Tests.Ipp;

public class IppServerTests
{
    /// <summary>The handler as IppServerInstaller registers it, over a default Printer.</summary>
    internal static IIppHandler CreateHandler()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton(Microsoft.Extensions.Options.Options.Create(new Printer()));
        services.AddSingleton(Microsoft.Extensions.Options.Options.Create(new IppJobReceivingOptions()));
        services.AddSingleton<IPrinterRepository, PrinterRepository>();
        services.InstallIppServer();
        return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IIppHandler>();
    }

    /// <summary>Sends the response through the codec the way the client reads it.</summary>
    internal static async Task<IppMessage> Answer(IIppHandler handler, IIppMessage request)
    {
        var body = new MemoryStream();
        await handler.HandleIpp(request).Serialize(body);
        body.Position = 0;
        return await IppMessage.Parse(body);
    }

    [Fact]
    public async Task GetPrinterAttributesAnswersEveryPrinterAttributeAndTheMediaCollections()
    {
        var response = await Answer(CreateHandler(), await Request(0x000B));

        Assert.Equal(StatusCode.SuccessfulOk, response.StatusCode);
        var printer = response.PrinterAttributes;
        Assert.Equal(3, EndianParser.ParseInt32BigEndian(printer.Attributes.Single(a => a.Name == "printer-state").Values[0], 0));
        Assert.Equal(new[] { "2.0", "1.1", "1.0" }, printer.Attributes.Single(a => a.Name == "ipp-versions-supported").Values.Select(System.Text.Encoding.UTF8.GetString));
        Assert.Equal(2, printer.Collections.Count(c => c.Name == "media-col-database"));
        var mediaColDefault = Assert.Single(printer.Collections, c => c.Name == "media-col-default");
        Assert.Equal("media-size", Assert.Single(mediaColDefault.IppCollections).Name);
    }

    [Fact]
    public async Task PrintJobCreatesAJobAndAnswersItsIdAndState()
    {
        var response = await Answer(CreateHandler(), await Request(0x0002));

        Assert.Equal(StatusCode.SuccessfulOk, response.StatusCode);
        Assert.Equal(1, global::Ipp.Client.Operations.IppOperation.ParseIntegerAttribute(response.JobAttributes, "job-id"));
        Assert.Equal(3, global::Ipp.Client.Operations.IppOperation.ParseIntegerAttribute(response.JobAttributes, "job-state"));
    }

    [Fact]
    public async Task RequestOfAnUnsupportedVersionIsRefused()
    {
        var request = await Request(0x000B);
        request.VersionMajor = 3;

        var response = await Answer(CreateHandler(), request);

        Assert.Equal(StatusCode.ServerErrorVersionNotSupported, response.StatusCode);
        Assert.Null(response.PrinterAttributes);
    }

    private static async Task<IppMessage> Request(byte operation)
    {
        var bytes = IppCodecTests.PrintJobRequest(new byte[] { 1, 2, 3, 4, 5 });
        bytes[3] = operation;
        return await IppMessage.Parse(new MemoryStream(bytes), false);
    }

    /// <summary>Publishes the Printer's *Attribute and *Collection properties, as the spooler's repository does.</summary>
    private class PrinterRepository : IPrinterRepository
    {
        private readonly IOptions<Printer> printer;

        public PrinterRepository(IOptions<Printer> printer) => this.printer = printer;

        public Printer GetPrinter() => printer.Value;

        public IppGroup GetAllPrinterAttributes(string printerDNSSDName) => new IppGroup
        {
            Attributes = typeof(Printer).GetProperties().Where(p => p.Name.EndsWith("Attribute")).Select(p => (IppAttribute)p.GetValue(GetPrinter())).ToList(),
            Collections = typeof(Printer).GetProperties().Where(p => p.Name.EndsWith("Collection")).Select(p => (IppCollection)p.GetValue(GetPrinter())).ToList(),
        };

        public IppGroup GetRequestedAttributes(IEnumerable<string> attributesNames)
        {
            var all = GetAllPrinterAttributes(null);
            return new IppGroup
            {
                Attributes = all.Attributes.Where(a => attributesNames.Contains(a.Name)).ToList(),
                Collections = all.Collections.Where(c => attributesNames.Contains(c.Name)).ToList(),
            };
        }
    }
}
