/*
 * Adapts the legacy parser to the IRenderer contract. It opens the job file through the
 * file-system abstraction and lets the legacy parser write the preview image. Any exception,
 * including one raised while opening the file, is logged and turned into a false result.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using LegacyParser;
using Microsoft.Extensions.Logging;

namespace Parser.Renderers
{
    internal class LegacyRendererAdapter : IRenderer
    {
        private readonly IFileSystem fileSystem;
        private readonly ILegacyParser legacyParser;
        protected readonly ILogger logger;

        public LegacyRendererAdapter(ILegacyParser legacyParser, IFileSystem fileSystem, ILogger<LegacyRendererAdapter> logger)
        {
            this.legacyParser = legacyParser;
            this.logger = logger;
            this.fileSystem = fileSystem;
        }

        public bool Render(string pathToJob, string pathToImage, int dpi)
        {
            logger.LogDebug("Rendering {PathToJob} to {PathToImage} job started.", pathToJob, pathToImage);

            try
            {
                using (Stream stream = fileSystem.File.OpenRead(pathToJob))
                using (legacyParser)
                {
                    // The using statements dispose both the stream and the injected legacy parser
                    // when rendering ends.
                    legacyParser.Render(stream, pathToImage, dpi);
                }
            }
            catch(Exception ex)
            {
                logger.LogError(ex, "Error parsing the job {JobPath}.", pathToJob);
                return false;
            }

            return true;
        }
    }
}
