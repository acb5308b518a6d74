/*
 * Carries everything the provider needs: the site server address source, the cache file location
 * and access, the three notifiers and one HttpClient created with the source. Build returns a new
 * provider on each call, with a Serilog logger scoped to that provider type. Each new provider
 * registers its callbacks with the update and load notifiers.
 */
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Serilog;

namespace Spooler.Configuration.Remote;

public class WelsaRioConfigurationSource : IConfigurationSource
{
    #region Implementation of IConfigurationSource

    public WelsaRioConfigurationSource(
        IBaseAddressProvider baseAddressProvider,
        IFileProvider fileProvider,
        string cachePath,
        IConfigurationUpdateNotifier configurationUpdateNotifier,
        IConfigurationLoadNotifier configurationLoadNotifier,
        IConfigurationLoadFailedNotifier configurationLoadFailedNotifier
    )
    {
        BaseAddressProvider = baseAddressProvider;
        CachePath = cachePath;
        FileProvider = fileProvider;

        ConfigurationUpdateNotifier = configurationUpdateNotifier;
        ConfigurationLoadNotifier = configurationLoadNotifier;
        ConfigurationLoadFailedNotifier = configurationLoadFailedNotifier;

        // The HttpClient is created once here and shared by every provider this source builds.
        Client = baseAddressProvider.DisableCertificateValidation
            ? new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true })
            : new HttpClient();
    }

    public IBaseAddressProvider BaseAddressProvider { get; }

    /// <summary>
    /// Protected init setters let a derived type replace the cache path, client and file provider
    /// while it is being constructed.
    /// </summary>
    public string CachePath { get; protected init; }
    public HttpClient Client { get; protected init; }
    public IFileProvider FileProvider { get; protected init; }

    public IConfigurationUpdateNotifier ConfigurationUpdateNotifier { get; }
    public IConfigurationLoadNotifier ConfigurationLoadNotifier { get; }
    public IConfigurationLoadFailedNotifier ConfigurationLoadFailedNotifier { get; }

    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        return new WelsaRioConfigurationProvider(this, Log.ForContext<WelsaRioConfigurationProvider>());
    }

    #endregion
}
