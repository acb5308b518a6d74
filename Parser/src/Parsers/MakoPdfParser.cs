/*
 * Subclass of the shared Mako parse flow that the factory selects when the job languages include
 * PDF.
 */
namespace Parser.Parsers;

using Microsoft.Extensions.Logging;
using Mako.Wrapper;


internal class MakoPdfParser
    : MakoParser
{
    public MakoPdfParser(
        IMakoInstance makoInstance,
        ILogger<MakoPdfParser> logger)
        : base(makoInstance, logger)
    {
    }

    protected override FileFormat FileFormat { get; }
}
