/*
 * Contract resolving the previous-version, next-version and versions-directory paths.
 */
namespace SpoolerUpdater.Update
{
  public interface IVersionPathResolver
  {
    string ResolvePreviousVersionPath();
    string ResolveNextVersionPath();
    string ResolvePathToVersionsDirectory();
  }
}
