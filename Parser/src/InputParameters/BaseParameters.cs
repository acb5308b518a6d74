namespace Parser.InputParameters;

using CommandLine;
using Spooler.Domain;

/// <summary>
/// Abstract parameters class common for all types of parameters (parse or render).
/// </summary>
public abstract record BaseParameters
{
    /// <summary>
    /// Gets or sets GUID of a process.
    /// </summary>
    [Option(
        'c',
        "correlation-id",
        Required = true,
        HelpText = "Set correlation ID of process.")]
    public Guid Guid { get; set; }

    /// <summary>
    /// Gets or sets job languges of a passed file.
    /// </summary>
    [Option('l', "languages", Required = true, HelpText = "Set job languages")]
    public IList<JobLanguage>? JobLanguages { get; set; }
}
