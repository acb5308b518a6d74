/*
 * Extension methods that build header-edit lists for print jobs. The string helpers turn a PJL
 * variable name into a line-matching regex pattern and a replacement line, and add them to a list
 * of HeaderModification. The group helpers add a modification group to a list only when the
 * request's job languages call for it, so callers can offer vendor groups without checking the job
 * first.
 */
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification;

internal static class HeaderModificationExtensions
{
    /// <summary>
    /// The pattern is extended with ".*\n" so it covers the rest of the matched line and its line
    /// feed. A line feed is appended to the substitution, so the new text is still a whole line; a
    /// null substitution yields just "\n".
    /// </summary>
    public static void Replace(this List<HeaderModification> modifications, string pattern, string? substitution, bool addWhenNotFoundBeforeInsertionLine = true)
    {
        modifications.Add(new HeaderModification(pattern + ".*\n", substitution + "\n", addWhenNotFoundBeforeInsertionLine));
    }

    public static void ReplaceQuotedValue(this List<HeaderModification> modifications, string variableName, string newValue, bool addWhenNotFoundBeforeInsertionLine = true)
    {
        // The pattern requires an equals sign after optional whitespace following the name. For
        // example, variable "JOBNAME" and value "Report" give the replacement line @PJL SET
        // JOBNAME="Report".
        modifications.Replace(@".*@PJL\s+SET\s+" + variableName + @"\s*=", "@PJL SET " + variableName + "=\"" + newValue + "\"", addWhenNotFoundBeforeInsertionLine);
    }

    public static void ReplaceValue(this List<HeaderModification> modifications, string variableName, string newValue, bool addWhenNotFoundBeforeInsertionLine = true)
    {
        // For example, variable "RESOLUTION" and value "600" give the pattern
        // .*@PJL\s+SET\s+RESOLUTION.*\n and the replacement @PJL SET RESOLUTION=600 plus a line
        // feed.
        modifications.Replace(@".*@PJL\s+SET\s+" + variableName, "@PJL SET " + variableName + "=" + newValue, addWhenNotFoundBeforeInsertionLine);
    }

    public static void Add(this List<HeaderModification> modifications, string substitution)
    {
        // A null pattern and true for the add flag mark a pure insertion with no line to match.
        modifications.Add(new HeaderModification(null, substitution + "\n", true));
    }

    public static void Remove(this List<HeaderModification> modifications, string headerName)
    {
        // An empty substitution becomes a bare line feed through Replace, and false is passed for
        // the flag named addWhenNotFoundBeforeInsertionLine.
        modifications.Replace(@".*@PJL\s+SET\s+" + headerName, string.Empty, false);
    }
    
    public static void AddPjlModification(this List<IHeaderModificationGroup> modifications, PrintRequest request, IHeaderModificationGroup modificationGroup)
    {
        if(request.JobWillContainPjl())
        {
            modifications.Add(modificationGroup);
        }
    }
        
    public static void AddPostScriptModification(this List<IHeaderModificationGroup> modifications, PrintRequest request, IHeaderModificationGroup modificationGroup)
    {
        if(request.PrintJob.JobLanguages.Contains(JobLanguage.PostScript))
        {
            modifications.Add(modificationGroup);
        }
    }
}
