/*
 * Reads a configuration folder into JSON objects keyed by file name, and writes such a dictionary
 * to a target folder.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SpoolerUpdater.Configuration
{
  public interface IConfigurationReaderWriter
  {
    IDictionary<string, JObject> ReadConfiguration(string configurationFolder);
    bool WriteConfiguration(IDictionary<string, JObject> configuration, string targetConfigurationFolder);
  }
}
