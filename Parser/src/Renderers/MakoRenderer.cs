/*
 * Shared preview rendering for Mako-backed formats. A subclass supplies the file format, and
 * Render opens the job with that format and saves a thumbnail image at the requested dpi. Failures
 * are not thrown to the caller; they are logged and reported as false.
 */
using System;
using Mako.Wrapper;
using Microsoft.Extensions.Logging;

namespace Parser.Renderers
{
    internal abstract class MakoRenderer : IRenderer
    {
        protected readonly ILogger logger;
        private readonly IMakoInstance makoInstance;

        protected MakoRenderer(IMakoInstance makoInstance, ILogger logger)
        {
            this.makoInstance = makoInstance;
            this.logger = logger;
        }

        protected abstract FileFormat FileFormat { get;  }

        public bool Render(string pathToJob, string pathToOutputImage, int dpi)
        {
            logger.LogDebug("Rendering preview of " + pathToJob + " job started.");
            try
            {
                // Disposing the opened assembly releases it whether saving succeeds or throws.
                using (IMakoAssembly assembly = makoInstance.Open(pathToJob, FileFormat))
                {
                    assembly.SaveThumbnail(pathToOutputImage, dpi, 0);
                    return true;
                }
            }
            catch(MakoDllException ex)
            {
                // This catch comes before the general one, as C# requires. It logs a Mako error on
                // open or save as a likely format mismatch.
                logger.LogError(ex, $"Opening {pathToJob} with {FileFormat} failed. Job is probably in different format.");
                return false;
            }
            catch(Exception ex)
            {
                logger.LogError(ex, "Error in rendering preview of the job " + pathToJob + ".");
                return false;
            }
        }
    }
}
