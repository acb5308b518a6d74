/*
 * Builds, once per print request, a list of header-line replacements that write the job name, the
 * user's login name and fixed print settings into PJL and PostScript header lines.
 * InsertionLinePrefix "@PJL ENTER" belongs to the same group. Values from the request are cleaned
 * first: HeaderValue strips double quotes and control characters, and PsStringValue also escapes
 * backslashes and parentheses for lines that sit inside PostScript strings. The login name can
 * have '@' replaced by a configured string. A grayscale render line is added only when finishing
 * options are applied through PJL and black-and-white is forced.
 */
using System.Collections.Generic;
using System.Linq;
using Spooler.Domain;
using Spooler.Options;

namespace Spooler.JobModification.HeaderModification.HeaderModifications;

internal class ToshibaPjlModifications : IHeaderModificationGroup
{
    /// <summary>
    /// Total length allowed for the job name, including the "__" and job-id suffix.
    /// </summary>
    internal const int pjlJobNameMaxlength = 68;

    public ToshibaPjlModifications(IOptionsModifiedMonitor<JobDeliveryOptions> jobDeliverOptionsMonitor, PrintRequest printRequest)
    {
        var jobTitle = HeaderValue(printRequest.PrintJob.JobTitle);
        // Example: JobId 42 gives the suffix "__42" of length 4, so Truncate receives 64 for the
        // title, and a title "Report" yields "Report__42".
        var jobId = "__" + printRequest.PrintJob.JobId;
        var maxJobLength = pjlJobNameMaxlength - jobId.Length;
        jobId = jobTitle.Truncate(maxJobLength) + jobId;
        // '@' is replaced only when the setting is non-empty and the name contains '@'. For
        // example, with "%", "user@domain" becomes "user%domain". HeaderValue runs after the
        // replacement, so quotes in the configured string are stripped too.
        var loginName = HeaderValue(string.IsNullOrEmpty(jobDeliverOptionsMonitor.CurrentValue.InternalLdapReplaceAtChar)
            || !printRequest.User.UserName.Contains("@")
            ? printRequest.User.UserName
            : printRequest.User.UserName
                .Replace("@", jobDeliverOptionsMonitor.CurrentValue.InternalLdapReplaceAtChar));

        Modifications = new List<HeaderModification>();
        // original spool name 
        Modifications.Replace(@"@PJL\s+JOB\s+NAME", $"@PJL JOB NAME=\"{jobId}\"", true);
        // username
        Modifications.Replace(@"^@PJL\s+COMMENT\s+DSSC\s+PRINT\s+USERLOGIN", $"@PJL COMMENT DSSC PRINT USERLOGIN={loginName}", true);
        // nickname
        Modifications.Replace(@"^@PJL\s+COMMENT\s+DSSC\s+PRINT\s+NICKNAME", $"@PJL COMMENT DSSC PRINT NICKNAME=\"{loginName}\"", true);
        // printmode
        Modifications.Replace(@"^@PJL\s+COMMENT\s+DSSC\s+PRINT\s+PRINTMODE", $"@PJL COMMENT DSSC PRINT PRINTMODE=NORMAL", true);
        // certified 
        Modifications.Replace(@"^@PJL\s+COMMENT\s+DSSC\s+PRINT\s+CERTIFIED", $"@PJL COMMENT DSSC PRINT CERTIFIED=1", true);
        // login name (UNIX-style)
        Modifications.Replace(@"^\t<</TSBPrivate\s+\(DSSC\s+PRINT\s+USERLOGIN", $"\t<</XXTSBPrivate (DSSC PRINT USERLOGIN=\"{PsStringValue(loginName)}\") >> setpagedevice\n", false);
        // original job name (PS)
        Modifications.Replace(@"^\t<</TSBPrivate\s+\(DSSC\s+JOB\s+NAME", $"\t<</XXTSBPrivate (DSSC JOB NAME=\"{PsStringValue(jobId)}\") >> setpagedevice\n", false);
        // login name
        Modifications.Replace(@"^@PJL\s+COMMENT\s+ACCOUNTNAME", $"@PJL COMMENT ACCOUNTNAME=\"{loginName}\" ACCOUNTTYPE=\"LDAP\"", true);
        // okilogin (PCL)
        Modifications.Replace(@"^@PJL\s+OKIAUXJOBINFO", $"@PJL OKIAUXJOBINFO DATA=\"UserName={loginName}\"", true);
        // okijobaccount (PCL)
        Modifications.Replace(@"^@PJL\s+OKIJOBACCOUNTJOB", $"@PJL OKIJOBACCOUNTJOB JOBACCOUNTID={printRequest.PrintJob.JobId} USERID=\"{loginName}\" JOBNAME=\"{printRequest.PrintJob.JobId}_{jobTitle}\"", true);
        // okiaccesscontrol (PCL)
        Modifications.Replace(@"^@PJL\s+OKIACCESSCONTROL", @"@PJL COMMENT OKIACCESSCONTROL", true);

        // Both conditions must hold; otherwise no render-mode replacement is added at all.
        if (printRequest.IppDeliveryFinishingOptionsApplicationMode == FinishingOptionsApplicationMode.Pjl
            && printRequest.PrintJob.FinishingOptions.ForceBw)
        {
            Modifications.Replace(@"^@PJL\s+COMMENT\s+DSSC\s+PRINT\s+RENDERMODE", $"@PJL COMMENT DSSC PRINT RENDERMODE=\"GRAYSCALE\"", true);
        }
    }

    public List<HeaderModification> Modifications { get; }

    public string InsertionLinePrefix => "@PJL ENTER";

    /// <summary>
    /// Null or empty input is returned unchanged. Otherwise quotes and control characters are
    /// removed so a value can't close a quoted header field or break the line; for example `My
    /// "Q3"&lt;tab&gt;plan` becomes `My Q3plan`.
    /// </summary>
    private static string HeaderValue(string value) =>
        string.IsNullOrEmpty(value) ? value : string.Concat(value.Where(c => c != '"' && !char.IsControl(c)));

    /// <summary>
    /// Backslashes are doubled first so the backslashes added for parentheses are not doubled
    /// again. For example, "a(b)\c" becomes "a\(b\)\\c".
    /// </summary>
    private static string PsStringValue(string value) =>
        string.IsNullOrEmpty(value) ? value : value.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
}
