/*
 * Registers the IPP job-printer services with dependency injection. A named HttpClient becomes the
 * typed IIppClient, and the delay factory and print-job monitor are singletons, while the printer
 * classes are transient. The client's primary handler comes from a callback that reads
 * JobDeliveryOptions when the handler is built, so IgnoreIppsMfdCertificateErrors decides whether
 * server certificates are checked.
 */
using System;
using System.Net.Http;
using Ipp.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Spooler.JobDelivery.Ipp.Services;
using Spooler.Options;

namespace Spooler.JobDelivery.Ipp
{
    public static class IppJobPrinterInstaller
    {
        public static void InstallIppJobPrinter(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddHttpClient("IppClient")
                             .ConfigurePrimaryHttpMessageHandler(ConfigureHttpMessageHandlerCallback)
                             .AddTypedClient<IIppClient, IppClient>();

            serviceCollection.AddSingleton<IDelayFactory, DelayFactory>();
            serviceCollection.AddSingleton<IPrintJobMonitor, PrintJobMonitor>();
            serviceCollection.AddTransient<IppJobPrinter>();
        }

        private static HttpMessageHandler ConfigureHttpMessageHandlerCallback(IServiceProvider provider)
        {
            // The option is read from the provider each time a handler is created; when true, the
            // callback below returns true for every certificate, whatever its errors.
            if(provider.GetService<IOptions<JobDeliveryOptions>>().Value.IgnoreIppsMfdCertificateErrors)
            {
                return new HttpClientHandler
                       {
                           ServerCertificateCustomValidationCallback =
                               (message, certificate2, arg3, arg4) => { return true; }
                       };
            }

            return new HttpClientHandler();
        }

        /// <summary>
        /// IppsJobPrinter needs IIppClient and IPrintJobMonitor, which InstallIppJobPrinter
        /// registers.
        /// </summary>
        public static void InstallIppsJobPrinter(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddTransient<IppsJobPrinter>();
        }
    }
}
