/*
 * Maps a request's delivery method to the matching printer backend, resolved from the service
 * provider.
 */
namespace Spooler.JobDelivery.Core;

using Domain;
using Ipp;
using Lpr;
using Microsoft.Extensions.DependencyInjection;
using Raw;

public class JobPrinterFactory : IJobPrinterFactory
{
    private readonly IServiceProvider serviceProvider;

    public JobPrinterFactory(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    public IJobPrinter Create(PrintRequest request)
    {
        // GetService returns null for an unregistered type, and the ! passes that null on to the
        // caller. Any method other than the four listed throws ArgumentOutOfRangeException.
        return request.Printer.DeliveryMethod switch {
            DeliveryMethod.Raw => serviceProvider.GetService<RawJobPrinter>()!,
            DeliveryMethod.Ipp => serviceProvider.GetService<IppJobPrinter>()!,
            DeliveryMethod.Ipps => serviceProvider.GetService<IppsJobPrinter>()!,
            DeliveryMethod.Lpr => serviceProvider.GetService<LprJobPrinter>()!,
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
