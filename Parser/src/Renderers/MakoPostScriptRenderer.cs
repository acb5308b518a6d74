/*
 * Selects PostScript as the format MakoRenderer opens jobs with; the factory resolves it with
 * GetRequiredService for PostScript jobs.
 */
using Mako.Wrapper;
using Microsoft.Extensions.Logging;

namespace Parser.Renderers
{
    internal class MakoPostScriptRenderer : MakoRenderer
    {
        protected override FileFormat FileFormat { get; } = FileFormat.PS;

        public MakoPostScriptRenderer(IMakoInstance makoInstance, ILogger<MakoPostScriptRenderer> logger) : base(makoInstance, logger)
        {
        }
    }
}
