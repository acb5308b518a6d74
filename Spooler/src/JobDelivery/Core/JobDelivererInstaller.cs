/*
 * Registers job delivery: the modifier services, the four printer backends, a singleton factory
 * that picks among them, and a transient deliverer, so each resolution builds a new deliverer.
 */
namespace Spooler.JobDelivery.Core;

using Ipp;
using JobModification;
using Lpr;
using Microsoft.Extensions.DependencyInjection;
using Raw;

public static class JobDelivererInstaller
{
    public static void InstallJobDeliverer(this IServiceCollection serviceCollection)
    {
        serviceCollection.InstallModifier();
        serviceCollection.InstallIppJobPrinter();
        serviceCollection.InstallIppsJobPrinter();
        serviceCollection.InstallLprJobPrinter();
        serviceCollection.InstallRawJobPrinter();
        serviceCollection.AddSingleton<IJobPrinterFactory, JobPrinterFactory>();
        serviceCollection.AddTransient<IJobDeliverer, JobDeliverer>();
    }
}
