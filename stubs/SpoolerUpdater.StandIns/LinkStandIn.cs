// Stand-in for the platform's link calls (kernel32 on Windows, libSystem on macOS) behind
// IFileUtilities: the "latest" directory link read and replaced with the .NET symbolic link API.
using System;
using System.IO;
using Microsoft.Extensions.Logging;
using SpoolerUpdater.FileSystem;

namespace SpoolerUpdater.StandIns
{
    public class LinkStandIn : IFileUtilities
    {
        private readonly ILogger<LinkStandIn> logger;

        public LinkStandIn(ILogger<LinkStandIn> logger)
        {
            this.logger = logger;
        }

        /// <summary>Gives the full path of the link's final target.</summary>
        public bool TryGetTargetOfLink(string linkPath, out string targetPath)
        {
            targetPath = new DirectoryInfo(linkPath).ResolveLinkTarget(returnFinalTarget: true)?.FullName;
            return !string.IsNullOrEmpty(targetPath);
        }

        /// <summary>The target must exist; an entry already at linkPath is replaced.</summary>
        public bool TrySetTargetOfLink(string linkPath, string targetPath)
        {
            if (!Directory.Exists(targetPath))
            {
                logger.LogDebug("The target directory {TargetDirectory} does not exist", targetPath);
                return false;
            }

            try
            {
                if (new DirectoryInfo(linkPath).LinkTarget != null || File.Exists(linkPath))
                {
                    File.Delete(linkPath);
                }

                Directory.CreateSymbolicLink(linkPath, targetPath);
                return true;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Symlink {LinkPath} could not be pointed at {TargetPath}.", linkPath, targetPath);
                return false;
            }
        }
    }
}
