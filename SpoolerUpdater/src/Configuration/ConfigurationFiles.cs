/*
 * File names of the JSON configuration files, also used as the keys of the loaded configuration
 * dictionary.
 */
namespace SpoolerUpdater.Configuration
{
  public static class ConfigurationFiles
  {
    public const string LocalConfiguration = "local.json";
    public const string StaticConfiguration = "static.json";
    public const string CachedConfiguration = "cached.json";
    public const string LoggingConfiguration = "logging.json";
  }
}
