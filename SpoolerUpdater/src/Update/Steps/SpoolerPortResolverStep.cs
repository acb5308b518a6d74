/*
 * Works out the Spooler's IPP port for the next version and stores it in the context under
 * "SpoolerPort". It tries the next version's configuration/local.json first, then
 * configuration/cached.json, then the JobReceivingOptions default. The first source that yields a
 * value wins. The step fails only if "NextVersionPath" is missing or not a string, or if
 * "SpoolerPort" is already in the context.
 */
using System;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Pipeline.Context;
using Pipeline.Steps;
using Spooler.Options;

namespace SpoolerUpdater.Update.Steps
{
    public class SpoolerPortResolverStep : PipelineStep
    {
        private readonly IFileSystem fileSystem;

        public SpoolerPortResolverStep(IFileSystem fileSystem, ILogger<SpoolerPortResolverStep> logger)
            : base(logger)
        {
            this.fileSystem = fileSystem;
        }

        public override bool CancelPipelineOnError => false;

        protected override bool Validate(IPipelineContext context)
        {
            return context.Items.ContainsKey("NextVersionPath");
        }

        protected override Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            if (!context.Items.TryGetValue("NextVersionPath", out var nextVersionPathValue) 
                || nextVersionPathValue is not string nextVersionPath)
            {
                logger.LogError("Could not retrieve next version path from the pipeline context.");
                return Task.FromResult(false);
            }

            var localConfigurationPath = fileSystem.Path.Combine(nextVersionPath, "configuration", "local.json");
            var cachedConfigurationPath = fileSystem.Path.Combine(nextVersionPath, "configuration", "cached.json");

            // Because of the else-if chain, a failed TryAdd here falls through to the final error
            // instead of trying the next source.
            if (TryRetrieveSpoolerPort(localConfigurationPath, out var spoolerPort))
            {
                logger.LogInformation("Resolved Spooler port {SpoolerPort} from the local configuration file.", spoolerPort);

                if (context.Items.TryAdd("SpoolerPort", spoolerPort))
                {
                    return Task.FromResult(true);
                }
            }
            else if (TryRetrieveSpoolerPort(cachedConfigurationPath, out var cachedSpoolerPort))
            {
                logger.LogInformation("Resolved Spooler port {SpoolerPort} from the cached configuration file.", cachedSpoolerPort);

                if (context.Items.TryAdd("SpoolerPort", cachedSpoolerPort))
                {
                    return Task.FromResult(true);
                }
            }
            else
            {
                // The default is whatever a freshly constructed JobReceivingOptions sets IppPort
                // to.
                var defaultPort = new JobReceivingOptions().IppPort;
                logger.LogInformation("Resolved Spooler port {SpoolerPort} which is the default value for the port..", defaultPort);

                if (context.Items.TryAdd("SpoolerPort", defaultPort))
                {
                    return Task.FromResult(true);
                }
            }

            logger.LogError("Could not resolve Spooler port from the configuration nor the default value.");
            return Task.FromResult(false);
        }

        /// <summary>
        /// Parses the file and looks up JobReceivingOptions.IppPort, matching both names
        /// case-insensitively. For example, {"jobReceivingOptions":{"ippport":631}} yields 631. A
        /// missing file, invalid JSON or a value that cannot convert to int is caught, logged and
        /// returns false. A missing section or property also returns false, but without a log
        /// entry.
        /// </summary>
        private bool TryRetrieveSpoolerPort(string jsonConfigurationPath, out int spoolerPort)
        {
            // Zero stays in the out value whenever false is returned.
            spoolerPort = 0;

            try
            {
                var jsonFileAsJObject = JObject.Parse(fileSystem.File.ReadAllText(jsonConfigurationPath));
                if (jsonFileAsJObject.TryGetValue("JobReceivingOptions", StringComparison.InvariantCultureIgnoreCase, out var jobReceivingToken)
                    && jobReceivingToken is JObject jobReceiving
                    && jobReceiving.TryGetValue("IppPort", StringComparison.InvariantCultureIgnoreCase, out var ippPortToken))
                {
                    spoolerPort = ippPortToken.ToObject<int>();
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.LogInformation("Spooler port could not be retrieved from the configuration file {ConfigurationFile} because of {ExceptionMessage}.", jsonConfigurationPath, ex.Message);
                return false;
            }

            return false;
        }
    }
}
