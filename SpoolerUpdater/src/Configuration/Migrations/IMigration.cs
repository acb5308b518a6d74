/*
 * One configuration migration: its target version, an in-place edit of the loaded files, and an
 * opt-in to run regardless of version.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SpoolerUpdater.Configuration.Migrations
{
  public interface IMigration
  {
    Version Version { get; }
    void Migrate(IDictionary<string, JObject> configuration);
    public bool RunAlways => false;
  }
}
