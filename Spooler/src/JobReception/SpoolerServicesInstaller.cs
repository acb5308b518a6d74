/*
 * Registers the spooler's dependency-injection services. These are the job store chosen by spooler
 * mode, the reception cache, the device repository, cloud token managers for two service accounts,
 * the IPP repositories and an optional LPR handler. In remote and cloud mode the job store talks
 * over HTTP through AccessTokenHandler, and in every other mode it is the in-process JobStore.
 * Each token manager is built from its options on first resolution.
 */
using Ipp.Server;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Spooler.JobReception.Ipp;
using Spooler.JobReception.Lpr;
using Spooler.JobReception.DeviceRepository;
using Spooler.JobReception.Store;
using Spooler.JobReception.Store.Cloud;
using Spooler.Options;
using Spooler.Options.CloudServiceAccount;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Spooler.JobReception;

public static class SpoolerServicesInstaller
{
    public static void InstallJobStore(this IServiceCollection services, SpoolerMode spoolerMode)
    {
        // Both Remote and Cloud use the remote store, and any other mode value gets the local
        // JobStore.
        if (spoolerMode is SpoolerMode.Remote or SpoolerMode.Cloud)
        {
            AddRemoteJobStore(services);
        }
        else
        {
            services.AddSingleton<IJobStore, JobStore>();
        }

        // Registered separately from IJobStore, so in remote and cloud mode the cache is still a local
        // JobStore, and in local mode this is a second JobStore instance distinct from the
        // IJobStore singleton.
        services.AddSingleton<IJobReceptionCache, JobStore>();
        services.AddSingleton<IDeviceRepository, Spooler.JobReception.DeviceRepository.DeviceRepository>();

        // Token managers are registered in every mode, whichever job store was chosen.
        ConfigureTokenGetters(services);
    }

    private static void ConfigureTokenGetters(IServiceCollection services)
    {
        services.AddSingleton<ICloudTokenManager<JobServiceAccountOptions>>(serviceProvider =>
        {
            var jobServiceAccountOptions = serviceProvider.GetRequiredService<IOptions<JobServiceAccountOptions>>();

            // This branch needs OidcClientCertificate to be set. Its certificate is attached to a
            // dedicated HttpClient handler by hand.
            if (jobServiceAccountOptions.Value.Kind == CredentialsKind.OidcClientCertificate)
            {
                return new ClientCertificateTokenManager<JobServiceAccountOptions>(
                    new HttpClient(new HttpClientHandler()
                    {
                        ClientCertificateOptions = ClientCertificateOption.Manual,
                        ClientCertificates = { jobServiceAccountOptions.Value.OidcClientCertificate!.ClientCertificate.ToCertificate() },
                    }),
                    jobServiceAccountOptions.Value,
                    serviceProvider.GetRequiredService<ILogger<ClientCertificateTokenManager<JobServiceAccountOptions>>>());
            }
            else
            {
                // Any other credential kind uses username/password authentication with a plain
                // HttpClient.
                return new UsernamePasswordTokenManager<JobServiceAccountOptions>(new HttpClient(), jobServiceAccountOptions.Value, serviceProvider.GetRequiredService<ILogger<UsernamePasswordTokenManager<JobServiceAccountOptions>>>());
            }
        });

        // Applies the same selection to the print job storage account, which gets its own
        // singleton and HttpClient.
        services.AddSingleton<ICloudTokenManager<PrintJobStorageAccountOptions>>(serviceProvider =>
        {
            var printJobStorageAccountOptions = serviceProvider.GetRequiredService<IOptions<PrintJobStorageAccountOptions>>();

            if (printJobStorageAccountOptions.Value.Kind == CredentialsKind.OidcClientCertificate)
            {
                return new ClientCertificateTokenManager<PrintJobStorageAccountOptions>(
                    new HttpClient(new HttpClientHandler()
                    {
                        ClientCertificateOptions = ClientCertificateOption.Manual,
                        ClientCertificates = { printJobStorageAccountOptions.Value.OidcClientCertificate!.ClientCertificate.ToCertificate() },
                    }),
                    printJobStorageAccountOptions.Value,
                    serviceProvider.GetRequiredService<ILogger<ClientCertificateTokenManager<PrintJobStorageAccountOptions>>>());
            }
            else
            {
                return new UsernamePasswordTokenManager<PrintJobStorageAccountOptions>(
                    new HttpClient(),
                    printJobStorageAccountOptions.Value,
                    serviceProvider.GetRequiredService<ILogger<UsernamePasswordTokenManager<PrintJobStorageAccountOptions>>>());
            }
        });
    }

    public static void InstallIppMiddlewareService(this IServiceCollection services)
    {
        // A singleton lets job info stored during one request be retrieved in a later one. The
        // printer repository lives per scope.
        services.AddSingleton<IJobInfoRepository, DummyJobInfoRepository>();
        services.AddScoped<IPrinterRepository, IppEverywherePrinterRepository>();
    }

    public static void InstallLinePrinterDaemon(this IServiceCollection services, JobReceivingOptions jobReceivingOptions)
    {
        // When LPR receiving is off, no ILprHandler is registered at all.
        if (jobReceivingOptions.LprReceivingEnabled)
        {
            services.AddTransient<ILprHandler, LprHandler>();
        }
    }

    private static void AddRemoteJobStore(this IServiceCollection services)
    {
        // AddHttpMessageHandler resolves the handler from the container, so the handler must be
        // registered there as well.
        services.AddTransient<AccessTokenHandler>();
        services
            .AddHttpClient<RemoteJobStoreClient>(
                client =>
                {
                    // Disables HttpClient's default 100-second timeout, so requests end only on
                    // completion or cancellation.
                    client.Timeout = Timeout.InfiniteTimeSpan;
                })
            .AddHttpMessageHandler<AccessTokenHandler>();

        services.AddSingleton<IJobStore, RemoteJobStore>();
    }
}
