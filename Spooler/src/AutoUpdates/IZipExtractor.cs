/*
 * Contract for extracting an archive into a target directory, returning a bool.
 */
namespace Spooler.AutoUpdates
{
    public interface IZipExtractor
    {
        bool Extract(string sourceArchive, string targetDirectory);
    }
}
