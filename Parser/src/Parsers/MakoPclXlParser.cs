/*
 * Parses PCL XL jobs through the shared Mako flow by supplying the PCLXL file format.
 */
namespace Parser.Parsers;

using Microsoft.Extensions.Logging;
using Mako.Wrapper;

internal class MakoPclXlParser
    : MakoParser
{
    public MakoPclXlParser(
        IMakoInstance makoInstance,
        ILogger<MakoPclXlParser> logger)
        : base(makoInstance, logger)
    {
    }

    protected override FileFormat FileFormat { get; } = FileFormat.PCLXL;
}
