namespace Parser.Parsers;

using global::Parser.InputParameters;
using Spooler.Domain;

/// <summary>
/// This interface declares a factory class creating instances of IParser.
/// </summary>
internal interface IParserFactory
{
    /// <summary>
    /// Creates instance of parser implementing IParser based on detected job language.
    /// The parser is chosen from the job languages, which may list several.
    /// </summary>
    /// <param name="jobLanguages"> Job languages provided by DISP. </param>
    /// <returns> An instance of a parser class. </returns>
    public IParser CreateParser(IEnumerable<JobLanguage> jobLanguages);
}
