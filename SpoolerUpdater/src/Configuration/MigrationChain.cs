/*
 * Reads every configuration file from the source folder into one dictionary, applies the selected
 * migrations to it in ascending version order, and writes the result to the destination. Each
 * migration edits the same in-memory dictionary, so later migrations see earlier changes. If any
 * migration throws, the error is logged and false is returned without writing anything. Errors
 * from reading or writing are not caught here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using SpoolerUpdater.Configuration.Migrations;

namespace SpoolerUpdater.Configuration
{
  public class MigrationChain : IMigrationChain
  {
    private readonly IEnumerable<IMigration> migrations;
    private readonly IConfigurationReaderWriter configurationReaderWriter;
    private readonly ILogger<MigrationChain> logger;

    public MigrationChain(IConfigurationReaderWriter configurationReaderWriter, IEnumerable<IMigration> migrations,
      ILogger<MigrationChain> logger)
    {
      this.configurationReaderWriter = configurationReaderWriter;
      this.migrations = migrations;
      this.logger = logger;
    }

    public bool Migrate(Version spoolerVersion, string source, string destination)
    {
      logger.LogInformation("Starting migration chain from Spooler with version {SpoolerVersion}", spoolerVersion);
      var configuration = configurationReaderWriter.ReadConfiguration(source);
      var migrationsToBeApplied = migrations
        .Where(migration => migration.RunAlways || migration.Version >= spoolerVersion)
        .OrderBy(migration => migration.Version)
        .ToList();
      logger.LogInformation("Applying {ApplicableMigrationsCount} out of {AllMigrationsCount} migrations to the configuration",
        migrationsToBeApplied.Count, migrations.Count());
      try
      {
        foreach (var migration in migrationsToBeApplied)
        {
          logger.LogInformation("Applying {TypeOfMigration} to configuration", migration.GetType());
          migration.Migrate(configuration);
        }
      }
      catch (Exception e)
      {
        logger.LogError(e, "Applying migrations failed.");
        return false;
      }

      return configurationReaderWriter.WriteConfiguration(configuration, destination);
    }
  }
}
