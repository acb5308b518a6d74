using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Spooler.JobDelivery.Core;
using Spooler.JobReception.Ipp;
using Spooler.Options;
using Spooler.ParserProcessWrapper;

namespace Spooler.Tests.Jobs;

/// <summary>
/// The spooler's delivery services registered as its startup does, with options from an in-memory
/// configuration.
/// </summary>
internal static class JobTestHost
{
    public static ServiceProvider Services(params (string Key, string Value)[] settings)
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(settings.Select(s => new KeyValuePair<string, string?>(s.Key, s.Value)))
            .Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.ConfigureOptionsUpdatedMonitor<SpoolerOptions>(configuration.GetSection("SpoolerOptions"));
        services.ConfigureOptionsUpdatedMonitor<JobDeliveryOptions>(configuration.GetSection("JobDeliveryOptions"));
        services.ConfigureOptionsUpdatedMonitor<JobReceivingOptions>(configuration.GetSection("JobReceivingOptions"));
        services.InstallJobAnalysis();
        services.InstallJobDeliverer();
        services.AddAutoMapper(typeof(FinishingOptionsMappingProfile));
        return services.BuildServiceProvider();
    }
}
