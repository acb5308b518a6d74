namespace Parser.InputParameters;

using CommandLine;

/// <summary>
/// Base class of parameters for parsers which has beside common properties for all types
/// input file.
/// </summary>
public abstract record BaseInputParameters
    : BaseParameters
{
    /// <summary>
    /// Gets or sets a path to a file that should be processed.
    /// </summary>
    [Option(
        'i',
        "input",
        Required = true,
        HelpText = "Set a path to file that should be processed.")]
    public string InputFile { get; set; } = null!;
}
