/*
 * Defines relative paths for the JSON files that the configuration code reads and writes, each
 * inside a folder named configuration. Path.Combine inserts the platform's directory separator, so
 * each path resolves against whatever base directory the code using it applies.
 */
using System.IO;

namespace Spooler.Configuration
{
    public static class ConfigurationPaths
    {
        private const string root = "configuration";
        public static readonly string Static = Path.Combine(root, "static.json");
        /// <summary>
        /// LocalOptions reads this file and rewrites it, and the same path is passed to the spooler
        /// ID provider.
        /// </summary>
        public static readonly string Local = Path.Combine(root, "local.json");
        public static readonly string CachedRessc = Path.Combine(root, "cached_ressc.json");
        public static readonly string Cached = Path.Combine(root, "cached.json");
        public static readonly string FromInstaller = Path.Combine(root, "from_installer.json");
        public static readonly string Logging = Path.Combine(root, "logging.json");
        public static readonly string Printer = Path.Combine(root, "printer.json");
        public static readonly string DevelopmentLocal = Path.Combine(root, "local.Development.json");
        public static readonly string DevelopmentConfiguration = Path.Combine(root, "development.json");
    }
}
