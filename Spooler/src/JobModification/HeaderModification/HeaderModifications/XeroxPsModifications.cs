/*
 * Builds, per print request, replacements for PostScript %% comment lines that carry accounting
 * information, filling in the cleaned user name and the job id. Its InsertionLinePrefix is
 * "%%XRXend".
 */
using System.Collections.Generic;
using System.Linq;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
{
    public class XeroxPsModifications : IHeaderModificationGroup
    {
        public XeroxPsModifications(PrintRequest printRequest)
        {
            // Only the user name is cleaned; the job id goes in unchanged.
            var userName = HeaderValue(printRequest.User.UserName);
            Modifications = new List<HeaderModification>();
            // Job originating user name
            Modifications.Replace(@"^%%OID_ATT_ACCOUNTING_INFORMATION_AVP \""XRX_USERID,", $"%%OID_ATT_ACCOUNTING_INFORMATION_AVP \"XRX_USERID,{userName}", true);
            // Job_originating_user_accounting_id
            Modifications.Replace(@"^%%OID_ATT_ACCOUNTING_INFORMATION_AVP \""XRX_ACCTID,", $"%%OID_ATT_ACCOUNTING_INFORMATION_AVP \"XRX_ACCTID,{printRequest.PrintJob.JobId}", true);
            // Job user name & accounting id
            Modifications.Replace(@"^%%OID_ATT_ACCOUNTING_INFORMATION \""", $"%%OID_ATT_ACCOUNTING_INFORMATION \"{userName}|{printRequest.PrintJob.JobId}\"", true);
        }

        public List<HeaderModification> Modifications { get; }

        public string InsertionLinePrefix => "%%XRXend";

        /// <summary>
        /// Returns null or empty input unchanged; otherwise removes double quotes and control
        /// characters so the name can't end the quoted value early.
        /// </summary>
        private static string HeaderValue(string value) =>
            string.IsNullOrEmpty(value) ? value : string.Concat(value.Where(c => c != '"' && !char.IsControl(c)));
    }
}
