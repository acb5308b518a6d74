namespace Parser.InputParameters;

using CommandLine;

/// <summary>
/// Implementation of a parser for renderer.
/// </summary>
[Verb("render", HelpText = "Set application to rendering mode.")]
public record RendererParameters
    : BaseInputParameters
{
    /// <summary>
    /// Gets or sets a path to a output file.
    /// </summary>
    [Option(
        'o',
        "output",
        Required = true,
        HelpText = "Output file.")]
    public string OutputFile { get; set; } = null!;

    /// <summary>
    /// Gets a resolution of the rendered image. The inputs that have their resolution defined
    /// (e.g. PDF) use their resolution rather than this setting.
    /// Setting it to 96 dpi makes it equivalent to legacy in "Internal" mode.
    /// </summary>
    [Option('d', "dpi", Required = false, Default = 72, HelpText = "Resolution of the rendered image")]
    public int Dpi { get; set; }
}
