/*
 * Configuration source that carries the path of the local configuration file. When the builder
 * builds it, it creates a SpoolerGuidProvider for that path, with a logger taken from the injected
 * factory.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Spooler.Configuration.SpoolerGuid
{
    public class SpoolerGuidSource : IConfigurationSource
    {
        private readonly ILoggerFactory loggerFactory;

        public SpoolerGuidSource(string configurationPath, ILoggerFactory loggerFactory)
        {
            this.loggerFactory = loggerFactory;

            ConfigurationPath = configurationPath;
        }

        public string ConfigurationPath { get; }

        /// <summary>
        /// Each Build call returns a new provider that shares this source's path.
        /// </summary>
        public IConfigurationProvider Build(IConfigurationBuilder builder)
        {
            return new SpoolerGuidProvider(this, loggerFactory.CreateLogger<SpoolerGuidProvider>());
        }
    }
}
