/*
 * Finds the previous and next version directories from the working directory. The next version is
 * the working directory itself. The versions directory is its parent, accepted only if that
 * parent's path ends with "versions". The previous version is the target of the "latest" link
 * inside it, read through the platform's IFileUtilities. ResolvePreviousVersionPath logs and
 * returns null when either lookup fails.
 */
using System;
using System.IO.Abstractions;
using Microsoft.Extensions.Logging;
using SpoolerUpdater.FileSystem;

namespace SpoolerUpdater.Update;

internal class VersionPathResolver : IVersionPathResolver
{
    private readonly IFileSystem fileSystem;
    private readonly IFileUtilities fileUtilities;
    private readonly ILogger<VersionPathResolver> logger;

    public VersionPathResolver(IFileSystem fileSystem, IFileUtilities fileUtilities,
        ILogger<VersionPathResolver> logger)
    {
        this.fileSystem = fileSystem;
        this.fileUtilities = fileUtilities;
        this.logger = logger;
    }

    public string ResolvePreviousVersionPath()
    {
        var versionsDirectory = ResolvePathToVersionsDirectory();
        if (String.IsNullOrEmpty(versionsDirectory))
        {
            logger.LogError("Could not find versions directory.");
            return null;
        }

        var latestSymlink = fileSystem.Path.Combine(versionsDirectory, "latest");
        if (!fileUtilities.TryGetTargetOfLink(latestSymlink, out var previousPath))
        {
            logger.LogError("Target of the {LatestSymlink} could not be resolved.", latestSymlink);
            return null;
        }

        return previousPath;
    }

    public string ResolveNextVersionPath() => fileSystem.Directory.GetCurrentDirectory();

    public string ResolvePathToVersionsDirectory()
    {
        var currentDirectory = fileSystem.Directory.GetCurrentDirectory();
        var parentDirectory = fileSystem.Directory.GetParent(currentDirectory).FullName;

        // For example, a working directory of /opt/x/versions/7 gives /opt/x/versions, while
        // /opt/x/bin gives null.
        return !parentDirectory.EndsWith("versions") ? null : parentDirectory;
    }
}
