/*
 * Moves the spooler Guid from SpoolerOptions in local.json to SpoolerOptions in static.json. It
 * creates the static object or section if absent and overwrites any Guid already there. Without
 * local.json, or without a Guid in it, only a log entry is made.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace SpoolerUpdater.Configuration.Migrations
{
  public class MigrationFrom_1_0_0_79 : IMigration
  {
    public Version Version { get; } = new("1.0.0.79");

    private readonly ILogger<MigrationFrom_1_0_0_79> logger;

    public MigrationFrom_1_0_0_79(ILogger<MigrationFrom_1_0_0_79> logger)
    {
      this.logger = logger;
    }
    public void Migrate(IDictionary<string, JObject> configuration)
    {
      if (!configuration.TryGetValue(ConfigurationFiles.LocalConfiguration, out var localConfiguration))
      {
        logger.LogInformation("No local configuration loaded.");
        return;
      }
      // The null-conditional lets a missing SpoolerOptions section fall through to the not-found
      // log.
      var spoolerIdToken = localConfiguration["SpoolerOptions"]?["Guid"];
      if (spoolerIdToken != null)
      {
        var spoolerId = spoolerIdToken.Value<string>();
        logger.LogInformation("Found {SpoolerId} in {LocalConfigurationFile}, migrating to {StaticConfigurationFile}",
          spoolerId, ConfigurationFiles.LocalConfiguration, ConfigurationFiles.StaticConfiguration);
        if (!configuration.TryGetValue(ConfigurationFiles.StaticConfiguration, out var staticConfiguration))
        {
          logger.LogInformation("No static configuration file was loaded, creating static configuration object.");
          staticConfiguration = new JObject();
        }

        staticConfiguration["SpoolerOptions"] = staticConfiguration["SpoolerOptions"] ?? new JObject();
        staticConfiguration["SpoolerOptions"]["Guid"] = spoolerId;
        // Storing the object back is needed when it was just created, so the writer sees
        // static.json.
        configuration[ConfigurationFiles.StaticConfiguration] = staticConfiguration;

        // Removes only the Guid property from local.json, so SpoolerOptions stays there, possibly
        // empty.
        spoolerIdToken.Parent.Remove();

        return;
      }

      logger.LogInformation("Spooler ID was not found in local configuration.");
    }
  }
}
