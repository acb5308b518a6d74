/*
 * Selects XPS as the format the shared Mako rendering path opens jobs with; all rendering logic
 * lives in MakoRenderer.
 */
using Mako.Wrapper;
using Microsoft.Extensions.Logging;

namespace Parser.Renderers
{
    internal class MakoXpsRenderer : MakoRenderer
    {
        protected override FileFormat FileFormat { get; } = FileFormat.XPS;

        public MakoXpsRenderer(IMakoInstance makoInstance, ILogger<MakoXpsRenderer> logger) : base(makoInstance, logger)
        {
        }
    }
}
