/*
 * Rewrites the JobReceivingOptions section of local.json in place. A separate IppsPort value
 * replaces IppPort and its own key is removed. A single IppReceivingEnabled flag is then set from
 * the UseIpp and UseIpps switches. Nothing changes when local.json was not loaded or has no
 * JobReceivingOptions section.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace SpoolerUpdater.Configuration.Migrations
{
  public class MigrationFrom_1_0_0_130 : IMigration
  {
    // Keys in local.json
    private const string ippPortKey = "IppPort";
    private const string useIppsKey = "UseIpps";
    private const string useIppKey = "UseIpp";
    private const string ippsPortKey = "IppsPort";

    public Version Version { get; } = new("1.0.0.130");

    private readonly ILogger<MigrationFrom_1_0_0_130> logger;

    public MigrationFrom_1_0_0_130(ILogger<MigrationFrom_1_0_0_130> logger)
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

      var jobReceivingToken = localConfiguration["JobReceivingOptions"];
      if (jobReceivingToken == null)
      {
        logger.LogInformation("Job Receiving has not been reconfigured, skipping migration.");
        return;
      }

      MigrateIppsPort(jobReceivingToken);
      MigrateIppEnabling(jobReceivingToken);
    }

    private void MigrateIppEnabling(JToken jobReceivingToken)
    {
      // Missing switches default to UseIpp true and UseIpps false, so an empty section enables
      // receiving, and UseIpp false with UseIpps true still gives true. Both old switch keys are
      // left in place.
      var useIpp = jobReceivingToken[useIppKey]?.Value<bool>() ?? true;
      var useIpps = jobReceivingToken[useIppsKey]?.Value<bool>() ?? false;
      var ippEnabled = useIpp || useIpps;
      logger.LogInformation(ippEnabled ? "Enabling IPP receiving." : "Disabling IPP receiving.");
      jobReceivingToken["IppReceivingEnabled"] = ippEnabled;
    }

    private void MigrateIppsPort(JToken jobReceivingToken)
    {
      var ippsPortToken = jobReceivingToken[ippsPortKey];
      if (ippsPortToken != null)
      {
        // A value that cannot convert to an integer throws, which makes the chain return false
        // without writing.
        var ippsPort = ippsPortToken.Value<int>();
        logger.LogInformation("IPP port configuration has been merged into one port with key (IppPort. Merging.");
        jobReceivingToken[ippPortKey] = ippsPort;
        // The value's parent is its JProperty, so removing it deletes the IppsPort key itself.
        jobReceivingToken[ippsPortKey].Parent.Remove();
      }
    }
  }
}
