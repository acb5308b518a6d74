namespace Parser.Parsers;

using Microsoft.Extensions.Logging;
using Mako.Wrapper;

using Mako = Mako.Wrapper.Mako;

/// <summary>
/// Mako parser used when the job languages include PDF.
/// </summary>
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
