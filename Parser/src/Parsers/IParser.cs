namespace Parser.Parsers;

using global::Parser.InputParameters;
using Spooler.Domain;

/// <summary>
/// This interface declares Parse method of parser implementing solution.
/// </summary>
internal interface IParser
{
    /// <summary>
    /// Method for parsing the file and extracting:
    /// - Number of pages.
    /// - Duplex print mode.
    /// - Number of copies.
    /// - If any page in the file is in color.
    /// - Page groups splitted into paper formats. Each page group (of specific width and height)
    /// contains groups of pages of this point. Each point group contains number of pages and color
    /// determination of each page.
    /// </summary>
    /// <param name="pathToJob"> A file to parse. </param>
    /// <param name="jobLanguages"> Job languages provided by DISP. </param>
    /// <param name="skipColorAnalysis"> Skip color analysis, if true. </param>
    /// <returns>
    /// Successful parsing returns the print job properties with all the obtained informations.
    /// If any error occurs during parsing, or the parser does not support the job, returns null.
    /// </returns>
    public PrintJobProperties? Parse(
        string pathToJob,
        IEnumerable<JobLanguage> jobLanguages,
        bool skipColorAnalysis);
}
