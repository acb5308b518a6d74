/*
 * Chooses a preview renderer from a job's language list and resolves it from the service provider,
 * so each call gets a fresh transient renderer. The first match in a fixed priority order wins.
 * Any exception while resolving or constructing the chosen renderer is caught, and NullRenderer is
 * returned instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Spooler.Domain;

namespace Parser.Renderers
{
    internal class RendererFactory : IRendererFactory
    {
        private readonly ILogger<RendererFactory> logger;
        private readonly IServiceProvider serviceProvider;

        public RendererFactory(IServiceProvider serviceProvider, ILogger<RendererFactory> logger)
        {
            this.serviceProvider = serviceProvider;
            this.logger = logger;
        }

        public IRenderer CreateRenderer(IEnumerable<JobLanguage> jobLanguages)
        {
            logger.LogInformation("Creating renderer for following job languages {JobLanguages}", jobLanguages);

            IRenderer renderer;

            try
            {
                // Priority order is PclXl, Xps, Pdf, PostScript, MakoPcl, then legacy. For
                // example, {Pdf, PostScript} yields MakoPdfRenderer.
                if (jobLanguages.Contains(JobLanguage.PclXl))
                {
                    renderer = serviceProvider.GetService<MakoPclXlRenderer>();
                }
                else if (jobLanguages.Contains(JobLanguage.Xps))
                {
                    renderer = serviceProvider.GetService<MakoXpsRenderer>();
                }
                else if (jobLanguages.Contains(JobLanguage.Pdf))
                {
                    renderer = serviceProvider.GetService<MakoPdfRenderer>();
                }
                else if (jobLanguages.Contains(JobLanguage.PostScript))
                {
                    renderer = serviceProvider.GetRequiredService<MakoPostScriptRenderer>();
                }
                else if (jobLanguages.Contains(JobLanguage.MakoPcl))
                {
                    // MakoPcl jobs get no preview, because NullRenderer returns false and Program
                    // turns that into exit code 1.
                    renderer = serviceProvider.GetService<NullRenderer>();
                }
                else
                {
                    // This branch is reached for Pcl, for any other language and for an empty
                    // list, so the legacy parser handles everything the Mako renderers do not.
                    renderer = serviceProvider.GetService<LegacyRendererAdapter>();
                }
            }
            catch(Exception ex)
            {
                logger.LogWarning(ex, "Could not create instance of renderer for {JobLanguages} creating default renderer", jobLanguages);
                // This GetRequiredService call sits outside any try, so a failure to build
                // NullRenderer propagates to the caller.
                renderer = serviceProvider.GetRequiredService<NullRenderer>();
            }

            logger.LogDebug("Renderer {RendererType} for print job was successfully created.", renderer.GetType().Name);

            return renderer;
        }
    }
}
