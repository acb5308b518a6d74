/*
 * Registers the LPR printer: a single shared LprSenderFactory, and a new LprJobPrinter for each
 * resolution so per-job state stays separate.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Spooler.JobDelivery.Lpr;

public static class LprJobPrinterInstaller
{
    public static void InstallLprJobPrinter(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<LprSenderFactory>();
        serviceCollection.AddTransient<LprJobPrinter>();
    }
}
