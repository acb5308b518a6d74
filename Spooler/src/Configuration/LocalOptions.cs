/*
 * Reads the local configuration file into a JObject and exposes its SiteServerOptions section as a
 * typed object. On save, it copies the selected site server alias back into that same JObject
 * before writing it out. GetLocalOptions must run before SaveLocalOptions if the save is to keep
 * the file's other keys, because saving serializes the JObject that was last parsed. Without a
 * prior load, the file is overwritten with a document holding only SiteServerOptions. All file
 * access goes through IFileSystem, so the disk can be replaced in tests.
 */
using System.IO.Abstractions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Spooler.Options;

namespace Spooler.Configuration
{
    public class LocalOptions : ILocalOptions
    {
        private static readonly string configFile = ConfigurationPaths.Local;

        private readonly IFileSystem fileSystem;
        private readonly ILogger<LocalOptions> logger;

        public SiteServerOptions SiteServerOptions { get; private set; } = new();

        public LocalOptions(ILogger<LocalOptions> logger, IFileSystem fileSystem)
        {
            this.logger = logger;
            this.fileSystem = fileSystem;
        }

        /// <summary>
        /// Re-reads and re-parses the file on every call and returns this same instance, so
        /// in-memory edits that were not saved are replaced. A missing file or invalid JSON
        /// surfaces as the exception thrown by the read or the parse.
        /// </summary>
        public ILocalOptions GetLocalOptions()
        {
            InitializeFromJson(ReadJsonFromConfigFile());

            return this;
        }

        public void SaveLocalOptions()
        {
            UpdateConfiguration();
            WriteJsonToConfigFile();
        }

        private void InitializeFromJson(string configJson)
        {
            ParseConfigFromJson(configJson);

            DeserializeOptions();
        }

        private string ReadJsonFromConfigFile()
        {
            logger.LogInformation("Loading local options from config file");

            return fileSystem.File.ReadAllText(configFile);
        }

        private Newtonsoft.Json.Linq.JObject configuration = new Newtonsoft.Json.Linq.JObject();
        private void ParseConfigFromJson(string configJson)
        {
            configuration = Newtonsoft.Json.Linq.JObject.Parse(configJson);
        }

        private void DeserializeOptions()
        {
            DeserializeSiteServerOptions();
        }

        private void DeserializeSiteServerOptions()
        {
            // When the section is absent, SiteServerOptions keeps its previous value, which on the
            // first load is the default object.
            if (configuration["SiteServerOptions"] != null)
            {
                var serializedSiteServerOptions = configuration["SiteServerOptions"]?.ToString() ?? string.Empty;
                SiteServerOptions = JsonConvert.DeserializeObject<SiteServerOptions>(serializedSiteServerOptions);
            }
        }

        private void UpdateConfiguration()
        {
            if(configuration["SiteServerOptions"] == null)
                configuration["SiteServerOptions"] = new Newtonsoft.Json.Linq.JObject();

            // A null or empty alias leaves any alias already stored in the file unchanged instead
            // of clearing it.
            if (!string.IsNullOrEmpty(SiteServerOptions.SelectedSiteServerAlias))
            {
                configuration["SiteServerOptions"]["SelectedSiteServerAlias"] = SiteServerOptions.SelectedSiteServerAlias;
            }
        }

        private void WriteJsonToConfigFile()
        {
            fileSystem.File.WriteAllText(configFile, ToJson());
            logger.LogInformation("Saved local SiteServerOptions selected alias: {SelectedSiteServerAlias}", SiteServerOptions.SelectedSiteServerAlias);
        }

        private string ToJson()
        {
            return configuration.ToString();
        }
    }
}
