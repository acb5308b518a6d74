/*
 * Removes the Path property from JobStoreOptions in local.json and keeps the other job store
 * settings. It skips with a log entry when local.json, the section or the property is absent.
 * RunAlways is true, so the chain applies it whatever the spooler version.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace SpoolerUpdater.Configuration.Migrations
{
  public class MigrationFrom_6_0_79 : IMigration
  {
    public Version Version { get; } = new("6.0.79");
    public bool RunAlways { get; } = true;

    private readonly ILogger<MigrationFrom_6_0_79> logger;

    public MigrationFrom_6_0_79(ILogger<MigrationFrom_6_0_79> logger)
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

      if (!localConfiguration.TryGetValue("JobStoreOptions", out var jobStoreOptionsTokens))
      {
        logger.LogInformation("Job store has not been reconfigured, skipping migration.");
        return;
      }

      // A JobStoreOptions value that is not an object becomes null here and is skipped.
      var jobStorePath = (jobStoreOptionsTokens as JObject)?.Property("Path");
      if (jobStorePath == null)
      {
        logger.LogInformation("Job store path has not been reconfigured, skipping migration.");
        return;
      }

      jobStorePath.Remove();
    }
  }
}
