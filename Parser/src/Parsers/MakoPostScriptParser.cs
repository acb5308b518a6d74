/*
 * Parses PostScript jobs through the shared Mako flow; the factory resolves it as a required
 * service.
 */
namespace Parser.Parsers;

using Microsoft.Extensions.Logging;
using Mako.Wrapper;

internal class MakoPostScriptParser
    : MakoParser
{
    public MakoPostScriptParser(
        IMakoInstance makoInstance,
        ILogger<MakoPostScriptParser> logger)
        : base(makoInstance, logger)
    {
    }

    protected override FileFormat FileFormat { get; } = FileFormat.PS;
}
