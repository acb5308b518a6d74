/*
 * Builds the full path of the SQLite database file and creates its directory when it is missing.
 */
using System.IO.Abstractions;
using System.Reflection;
using Microsoft.Extensions.Options;
using Spooler.Options;

namespace Spooler.Persistence
{
    public class DbPathResolver : IDbPathResolver
    {
        private readonly IFileSystem fileSystem;
        private readonly IOptions<SpoolerOptions> spoolerOptions;

        public DbPathResolver(IOptions<SpoolerOptions> spoolerOptions, IFileSystem fileSystem)
        {
            this.spoolerOptions = spoolerOptions;
            this.fileSystem = fileSystem;
        }

        /// <summary>
        /// A rooted DatabaseDirectoryPath is used as given, and a relative one is joined to the
        /// entry assembly's folder, so "data" with the app in /app gives /app/data/spooler.db. The
        /// directory is created first because SQLite cannot create a file in a missing folder.
        /// </summary>
        public string CreatePath()
        {
            var path = fileSystem.Path.IsPathRooted(spoolerOptions.Value.DatabaseDirectoryPath)
                ? spoolerOptions.Value.DatabaseDirectoryPath
                : fileSystem.Path.Combine(fileSystem.Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!, spoolerOptions.Value.DatabaseDirectoryPath);

            if (!this.fileSystem.Directory.Exists(path))
            {
                this.fileSystem.Directory.CreateDirectory(path);
            }

            return fileSystem.Path.Combine(path, "spooler.db");
        }
    }
}
