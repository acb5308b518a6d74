using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Spooler.Configuration.Remote;
using Spooler.Configuration.SpoolerGuid;

namespace Spooler.Configuration
{
    public static class IConfigurationBuilderExtensions
    {
        /// <summary>
        /// The WelsaRio source is added before the JSON file at cachePath. The file is required and
        /// reloads on change, so it must exist before the configuration is built. Keys in the file
        /// override the same keys from the source.
        /// </summary>
        public static IConfigurationBuilder AddWelsaRio(this IConfigurationBuilder configurationBuilder, IFileProvider contentRootFileProvider, IBaseAddressProvider baseAddressProvider, string cachePath, IConfigurationUpdateNotifier configurationUpdateNotifier, IConfigurationLoadNotifier configurationLoadNotifier, IConfigurationLoadFailedNotifier configurationLoadFailedNotifier)
        {
            return configurationBuilder
                .Add(new WelsaRioConfigurationSource(baseAddressProvider, contentRootFileProvider, cachePath, configurationUpdateNotifier, configurationLoadNotifier, configurationLoadFailedNotifier))
                .AddJsonFile(cachePath, false, true);
        }

        /// <summary>
        /// The Guid source is added first because its Load writes the ID into
        /// localConfigurationPath. The required JSON file added after it can then be read.
        /// Reload-on-change picks up later edits.
        /// </summary>
        public static IConfigurationBuilder AddSpoolerGuid(this IConfigurationBuilder configurationBuilder, string localConfigurationPath, ILoggerFactory loggerFactory)
        {
            return configurationBuilder
                .Add(new SpoolerGuidSource(localConfigurationPath, loggerFactory))
                .AddJsonFile(localConfigurationPath, false, true);
        }
    }
}
