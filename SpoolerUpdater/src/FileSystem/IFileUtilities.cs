/*
 * Contract for reading and setting a link's target, reporting success.
 */
namespace SpoolerUpdater.FileSystem
{
  public interface IFileUtilities
  {
    bool TryGetTargetOfLink(string linkPath, out string targetPath);
    bool TrySetTargetOfLink(string linkPath, string targetPath);
  }
}
