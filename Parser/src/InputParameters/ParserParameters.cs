namespace Parser.InputParameters;

using CommandLine;

/// <summary>
/// Implementation of a parser for job.
/// </summary>
[Verb("parse", HelpText = "Set application to parsing mode.")]
public record ParserParameters
    : BaseInputParameters
{
    /// <summary>
    /// Gets or sets if color analysis should be skipped.
    /// </summary>
    [Option(
        's',
        "skip-color-analysis",
        Required = false,
        Default = false,
        HelpText = "This opts out of per page color analysis. This option is ignore when parsing PCL5 files.")]
    public bool SkipColorAnalysis { get; set; }
}
