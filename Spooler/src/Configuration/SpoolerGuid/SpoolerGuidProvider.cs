/*
 * Configuration provider that makes sure the local configuration file holds a spooler ID under
 * SpoolerOptions:Guid. Load reads the file, starting from an empty object if the file is missing
 * or cannot be parsed. It then takes a valid GUID from the environment, keeps a non-empty ID
 * already in the file, or generates a new one, and rewrites the file in the first and last cases.
 * It adds no keys to its own Data; the value reaches configuration through the JSON file source
 * that is registered after it.
 */
using System;
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Spooler.Configuration.SpoolerGuid
{
    public class SpoolerGuidProvider : ConfigurationProvider
    {
        private readonly ILogger<SpoolerGuidProvider> logger;
        private readonly SpoolerGuidSource spoolerGuidSource;

        public SpoolerGuidProvider(SpoolerGuidSource spoolerGuidSource, ILogger<SpoolerGuidProvider> logger)
        {
            this.spoolerGuidSource = spoolerGuidSource;
            this.logger = logger;
        }

        public override void Load()
        {
            var local = LoadOrCreateConfiguration();

            // The environment takes precedence over the file: a valid GUID there overwrites any ID
            // the file held.
            if (TryGetIdFromEnvironment(out var spoolerId))
            {
                local["SpoolerOptions"]!["Guid"] = spoolerId;

                logger.LogInformation("Found Spooler ID {SpoolerId} in environment variables. Persisting to {ConfigurationFile}", spoolerId, spoolerGuidSource.ConfigurationPath);
            }
            else if (local["SpoolerOptions"]!["Guid"] != null && local["SpoolerOptions"]!["Guid"]!.Value<string>() != string.Empty)
            {
                // Returns early without rewriting the file, so its formatting and contents stay as
                // they were.
                logger.LogInformation("Using Spooler ID {SpoolerId} from file {ConfigurationFile}", local["SpoolerOptions"]!["Guid"]!.Value<string>(), spoolerGuidSource.ConfigurationPath);
                return;
            }
            else
            {
                // Reached when the file is missing, malformed, or has a missing or empty Guid. A
                // malformed file is replaced by a new document that contains only SpoolerOptions.
                var spoolerGuid = Guid.NewGuid();

                local["SpoolerOptions"]!["Guid"] = spoolerGuid;

                logger.LogInformation("Generated new Spooler ID {SpoolerId} and written to configuration file {ConfigurationFile}", spoolerGuid, spoolerGuidSource.ConfigurationPath);
            }

            // Rewrites the whole file as indented JSON using System.IO directly, not an injected
            // file system; a write failure propagates out of Load.
            File.WriteAllText(spoolerGuidSource.ConfigurationPath, JsonConvert.SerializeObject(local, Formatting.Indented));
        }

        private JObject LoadOrCreateConfiguration()
        {
            JObject json;

            // Any failure to read or parse is swallowed and treated as an empty document.
            try
            {
                json = JObject.Parse(File.ReadAllText(spoolerGuidSource.ConfigurationPath));
            }
            catch
            {
                logger.LogInformation("Configuration in file {ConfigurationFile} could not be loaded. The file might not exist or the configuration is malformed.", spoolerGuidSource.ConfigurationPath);
                json = new JObject();
            }

            if (json["SpoolerOptions"] == null)
            {
                json.Add("SpoolerOptions", new JObject());
            }

            return json;
        }

        private static bool TryGetIdFromEnvironment(out Guid spoolerId)
        {
            // The double underscore is the environment-variable spelling of the
            // SpoolerOptions:Guid key. Example: a GUID string returns true, while an unset, empty
            // or malformed value returns false and leaves spoolerId as Guid.Empty.
            spoolerId = default;

            if (Guid.TryParse(Environment.GetEnvironmentVariable($"SpoolerOptions__Guid"), out var grp))
            {
                spoolerId = grp;

                return true;
            }

            return false;
        }
    }
}
