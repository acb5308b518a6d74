/*
 * Checks before configuration is migrated that the source and target folders both exist and that
 * the source holds at least one top-level *.json file. It logs the first check that fails and
 * returns false.
 */
using Microsoft.Extensions.Logging;
using System.IO;
using System.IO.Abstractions;

namespace SpoolerUpdater.Configuration
{
	internal class ConfigurationStructureValidator: IConfigurationStructureValidator
	{
		private readonly IFileSystem fileSystem;
		private readonly ILogger<ConfigurationStructureValidator> logger;

		public ConfigurationStructureValidator(IFileSystem fileSystem, ILogger<ConfigurationStructureValidator> logger)
		{
			this.fileSystem = fileSystem;
			this.logger = logger;
		}

		public bool Validate(string sourceConfigurationFolder, string targetConfigurationFolder)
		{
			if(!fileSystem.Directory.Exists(sourceConfigurationFolder))
			{
				logger.LogError("Configuration cannot be migrated because source directory {SourceDirectory} does not exist and there is no configuration to copy.", sourceConfigurationFolder);
				return false;
			}
			if(!fileSystem.Directory.Exists(targetConfigurationFolder))
			{
				logger.LogError("Configuration cannot be successfully migrated because target directory {TargetDirectory} does not exist. This might be because of a corrupted installation. Check the contents of the folder with the new version whether it contains Configuration folder.", targetConfigurationFolder);
				return false;
			}

			// A cached configuration file counts here even though
			// ConfigurationReaderWriter.ReadConfiguration skips it, so a folder holding only such
			// a file passes this check.
			if(fileSystem.Directory.GetFiles(sourceConfigurationFolder, "*.json", SearchOption.TopDirectoryOnly).Length == 0)
			{
				logger.LogError("There are no configuration files to be migrated.");
				return false;
			}

			return true;
		}
	}
}
