/*
 * Parses XPS jobs through the shared Mako flow by supplying the XPS file format to open.
 */
namespace Parser.Parsers;

using Microsoft.Extensions.Logging;
using Mako.Wrapper;


internal class MakoXpsParser
    : MakoParser
{
    public MakoXpsParser(
        IMakoInstance makoInstance,
        ILogger<MakoXpsParser> logger)
        : base(makoInstance, logger)
    {
    }

    protected override FileFormat FileFormat { get; } = FileFormat.XPS;
}
