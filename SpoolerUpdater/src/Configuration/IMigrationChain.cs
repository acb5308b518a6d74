/*
 * Contract for migrating configuration from source to destination for a spooler version.
 */
using System;

namespace SpoolerUpdater.Configuration
{
  public interface IMigrationChain
  {
    bool Migrate(Version spoolerVersion, string source, string destination);
  }
}
