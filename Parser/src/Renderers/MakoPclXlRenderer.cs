/*
 * Selects PCL XL as the format the shared Mako rendering path opens jobs with; all rendering logic
 * lives in MakoRenderer.
 */
using Mako.Wrapper;
using Microsoft.Extensions.Logging;

namespace Parser.Renderers
{
    internal class MakoPclXlRenderer : MakoRenderer
    {
        protected override FileFormat FileFormat { get; } = FileFormat.PCLXL;

        public MakoPclXlRenderer(IMakoInstance makoInstance, ILogger<MakoPclXlRenderer> logger) : base(makoInstance, logger)
        {
        }
    }
}
