// Stand-in for the Serilog.Sinks.File.Archive package, which no registry here serves: file
// lifecycle hooks that compress a rolled log file before the file sink deletes it.
using System.IO.Compression;

namespace Serilog.Sinks.File.Archive
{
    public class ArchiveHooks : FileLifecycleHooks
    {
        private readonly CompressionLevel compressionLevel;

        public ArchiveHooks(CompressionLevel compressionLevel = CompressionLevel.Fastest)
        {
            this.compressionLevel = compressionLevel;
        }

        /// <summary>Writes the file that is about to be deleted to "path.gz" beside it.</summary>
        public override void OnFileDeleting(string path)
        {
            using var input = System.IO.File.OpenRead(path);
            using var output = System.IO.File.Create(path + ".gz");
            using var gzip = new GZipStream(output, compressionLevel);
            input.CopyTo(gzip);
        }
    }
}
