/*
 * Plugs into the shared Mako rendering path and supplies only a constructor and the FileFormat
 * that MakoRenderer opens jobs with.
 */
using Mako.Wrapper;
using Microsoft.Extensions.Logging;

namespace Parser.Renderers
{
    internal class MakoPdfRenderer : MakoRenderer
    {
        public MakoPdfRenderer(IMakoInstance makoInstance, ILogger<MakoPdfRenderer> logger) : base(makoInstance, logger)
        {
        }

        protected override FileFormat FileFormat { get; }
    }
}
