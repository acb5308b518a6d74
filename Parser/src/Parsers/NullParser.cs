/*
 * Always returns null, which callers of IParser read as an unsupported or failed job.
 */
namespace Parser.Parsers;

using Spooler.Domain;

internal class NullParser
    : IParser
{
    public PrintJobProperties? Parse(
        string pathToJob,
        IEnumerable<JobLanguage> jobLanguages,
        bool skipColorAnalysis)
    {
        return null;
    }
}
