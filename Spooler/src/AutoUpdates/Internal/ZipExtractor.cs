/*
 * Extracts a zip archive, opened through the file-system abstraction, into a target folder with
 * System.IO.Compression, turning any failure into a logged false result.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.IO.Compression;
using Microsoft.Extensions.Logging;

namespace Spooler.AutoUpdates.Internal
{
    public class ZipExtractor : IZipExtractor
    {
        private readonly IFileSystem fileSystem;
        private readonly ILogger<ZipExtractor> logger;

        public ZipExtractor(IFileSystem fileSystem, ILogger<ZipExtractor> logger)
        {
            this.fileSystem = fileSystem;
            this.logger = logger;
        }

        public bool Extract(string sourceArchive, string targetDirectory)
        {
            try
            {
                using var archiveStream = fileSystem.FileStream.Create(sourceArchive, FileMode.Open);
                using var archive = new ZipArchive(archiveStream, ZipArchiveMode.Read);
                // This overload throws when a file for an entry already exists, so
                // UpdatePackage.Extract clears the target folder before calling in; entries are
                // written through System.IO rather than the abstraction.
                archive.ExtractToDirectory(targetDirectory);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Update package at {SourcePath} could not be extracted.", sourceArchive);
                return false;
            }

            return true;
        }
    }
}
