/*
 * Builds, per print request, PJL header-line replacements that write the cleaned job title, user
 * name and job id into job-name, accounting and user comment lines. Its InsertionLinePrefix is
 * "@PJL ENTER". The title and user name pass through HeaderValue, which drops double quotes and
 * control characters, while the job id is inserted unchanged. Each call pairs a line pattern with
 * the full replacement line, and the values are taken once in the constructor, so the list
 * reflects the request as it was at construction.
 */
using System.Collections.Generic;
using System.Linq;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications;

internal class XeroxPjlModifications : IHeaderModificationGroup
{
    public XeroxPjlModifications(PrintRequest printRequest)
    {
        var jobTitle = HeaderValue(printRequest.PrintJob.JobTitle);
        var userName = HeaderValue(printRequest.User.UserName);
        Modifications = new List<HeaderModification>();
        // encrypted xrx begin
        Modifications.Replace(@"^@PJL COMMENT XRXbegin", $"@PJL COMMENT XRXbegin", true);
        // job name
        Modifications.Replace(@"^@PJL\s+COMMENT\s+JOB\s+NAME", $"@PJL COMMENT JOB NAME=\"{jobTitle}\";",
            true);
        // job name
        Modifications.Replace(@"^@PJL\s+COMMENT\s+OID_ATT_JOB_NAME",
            $"@PJL COMMENT OID_ATT_JOB_NAME \"{jobTitle}\";", true);
        // Job originating user name
        Modifications.Replace(@"^@PJL\s+COMMENT\s+OID_ATT_ACCOUNTING_INFORMATION_AVP\s+\""XRX_USERID,",
            $"@PJL COMMENT OID_ATT_ACCOUNTING_INFORMATION_AVP \"XRX_USERID,{userName}\";", true);
        // Job_originating_user_accounting_id
        Modifications.Replace(@"^@PJL\s+COMMENT\s+OID_ATT_ACCOUNTING_INFORMATION_AVP\s+\""XRX_ACCTID,",
            $"@PJL COMMENT OID_ATT_ACCOUNTING_INFORMATION_AVP \"XRX_ACCTID,{printRequest.PrintJob.JobId}\";",
            true);
        // job name
        Modifications.Replace(@"^@PJL\s+COMMENT\s+JOB\s+NAME", $"@PJL COMMENT JOB NAME=\"{jobTitle}\";",
            true);
        // Job user name & accounting id
        Modifications.Replace(@"^@PJL\s+COMMENT\s+OID_ATT_ACCOUNTING_INFORMATION\s+\""",
            $"@PJL COMMENT OID_ATT_ACCOUNTING_INFORMATION \"{userName}|{printRequest.PrintJob.JobId}\";",
            true);
        // end encrypted xrx
        Modifications.Replace(@"^@PJL COMMENT XRXend", $"@PJL COMMENT XRXend", true);
        // user name
        Modifications.Replace(@"@PJL\s+XJAUSERNAME", $"@PJL XJAUSERNAME=\"{userName}\"", true);
        // file name
        Modifications.Replace(@"@PJL\s+XJAFILENAME", $"@PJL XJAFILENAME=\"{jobTitle}\"", true);
        // Job originating user accounting id
        Modifications.Replace(@"@PJL\s+XCLIENTJOBID", $"@PJL XCLIENTJOBID=\"{printRequest.PrintJob.JobId}\"", true);
    }

    public List<HeaderModification> Modifications { get; }

    public string InsertionLinePrefix => "@PJL ENTER";

    /// <summary>
    /// Same cleaning as the other header groups: null or empty is returned as is, otherwise double
    /// quotes and control characters are removed.
    /// </summary>
    private static string HeaderValue(string value) =>
        string.IsNullOrEmpty(value) ? value : string.Concat(value.Where(c => c != '"' && !char.IsControl(c)));
}
