/*
 * Contract that checks a source configuration folder against a target folder.
 */
namespace SpoolerUpdater.Configuration
{
  public interface IConfigurationStructureValidator
  {
    bool Validate(string sourceConfigurationFolder, string targetConfigurationFolder);
  }
}
