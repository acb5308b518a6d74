using Ipp.Converter;
using Ipp.Core;
using Ipp.Server;
using Ipp.Server.IppHandling;
using Ipp.Server.JobRepository;
using Ipp.Server.Printers;
using Microsoft.Extensions.DependencyInjection;
using Spooler.JobReception;
using Xunit;

namespace Spooler.Tests.Ipp;

public class IppServerTests
{
    [Theory]
    [InlineData(OperationId.GetPrinterAttributes)]
    [InlineData(OperationId.GetJobs)]
    [InlineData(OperationId.CreateJob)]
    [InlineData(OperationId.CancelJob)]
    public void RequestOfAnUnsupportedVersionIsRefused(OperationId operation)
    {
        // The handler and the printer repository as the spooler's startup registers them, over a default Printer.
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton(Microsoft.Extensions.Options.Options.Create(new Printer()));
        services.AddSingleton(Microsoft.Extensions.Options.Options.Create(new IppJobReceivingOptions()));
        services.InstallIppServer();
        services.InstallIppMiddlewareService();
        var handler = services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IIppHandler>();

        var response = handler.HandleIpp(new IppMessage { VersionMajor = 3, RequestId = 1, OperationId = operation });

        Assert.Equal(StatusCode.ServerErrorVersionNotSupported, response.StatusCode);
    }
}
