/*
 * Copies JSON configuration files between folders as parsed objects. ReadConfiguration loads each
 * top-level *.json file of one folder into a dictionary keyed by bare file name, and
 * WriteConfiguration writes such a dictionary out to another folder as one indented file per key.
 * Because the keys carry no directory, a dictionary read from one folder can be written unchanged
 * into another.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;

namespace SpoolerUpdater.Configuration
{
	internal class ConfigurationReaderWriter: IConfigurationReaderWriter
	{
		private readonly IFileSystem fileSystem;
		private readonly ILogger<ConfigurationReaderWriter> logger;

		public ConfigurationReaderWriter(IFileSystem fileSystem, ILogger<ConfigurationReaderWriter> logger)
		{
			this.fileSystem = fileSystem;
			this.logger = logger;
		}

		/// <summary>
		/// Reads all `*.json` configuration files in given directory.
		/// </summary>
		/// <param name="configurationFolder">directory to load the configuration files from</param>
		/// <returns>Dictionary of configuration file name as key and its contents as JSON object. Could be an empty dictionary if no files were loaded</returns>
		public IDictionary<string, JObject> ReadConfiguration(string configurationFolder)
		{
			var result = new Dictionary<string, JObject>();
			// Only the folder itself is searched, so files in subfolders are ignored.
			var configurationFiles = fileSystem.Directory.GetFiles(configurationFolder, "*.json", SearchOption.TopDirectoryOnly);
			foreach(var configurationFile in configurationFiles)
			{
				var filename = fileSystem.Path.GetFileName(configurationFile);
				if (string.IsNullOrEmpty(filename))
					continue;

				// This is a substring match, so any name containing cached.json, such as
				// app.cached.json, is skipped, not just a file named exactly that.
				if(filename.Contains("cached.json"))
				{
					logger.LogInformation("Skipping loading of cached configuration file {ConfigurationFile}.", "cached.json");
					continue;
				}
				
				try
				{
					// A file that is not valid JSON, or whose root is not an object (JObject.Parse
					// rejects an array), is logged and left out, so the result holds only the
					// files that parsed.
					result[filename] = JObject.Parse(fileSystem.File.ReadAllText(configurationFile));
				}
				catch (Exception ex)
				{
					logger.LogError(ex, "Could not read/parse configuration file at {ConfigurationFile}", configurationFile);
				}
			}

			return result;
		}

		public bool WriteConfiguration(IDictionary<string, JObject> configuration, string targetConfigurationFolder)
		{
			// An empty dictionary, which ReadConfiguration returns when nothing parsed, is treated
			// as a failure.
			if(configuration.Keys.Count == 0)
			{
				logger.LogError("Configuration could not be written, it didn't contain any configuration files.");
				return false;
			}

			foreach(var key in configuration.Keys)
			{
				var fullConfigurationPath = fileSystem.Path.Combine(targetConfigurationFolder, key);
				var configuration_string = configuration[key].ToString(Formatting.Indented);
				// An existing file is deleted before writing, and a failed delete stops the whole
				// write.
				if(fileSystem.File.Exists(fullConfigurationPath))
				{
					logger.LogInformation("File {ConfigurationFile} existed in the target directory, deleting.", key);
					try
					{
						fileSystem.File.Delete(fullConfigurationPath);
					}
					catch (Exception ex)
					{
						logger.LogError(ex, "Configuration file {ConfigurationFile} could not be deleted.", fullConfigurationPath);
						return false;
					}
				}

				try
				{
					fileSystem.File.WriteAllText(fullConfigurationPath, configuration_string);
					logger.LogInformation("Writing configuration to {DestinationConfigurationFile}", fullConfigurationPath);
				}
				catch (Exception ex)
				{
					logger.LogError(ex, "Configuration could not be written to {DestinationConfigurationFile}", fullConfigurationPath);
					// Keys are written one at a time and the method returns on the first failure,
					// so files for earlier keys stay written; with three keys and a failure on the
					// second, only the first ends up in the target folder.
					return false;
				}
			}
			
			return true;
		}
	}
}
