using Spooler.Domain;
using System.Collections.Generic;
using System.Linq;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
{
    /// <summary>
    /// Sets job name, account user, job id and document name for Fuji Xerox PJL headers.
    /// </summary>
    internal class FujiXeroxPjlModifications : IHeaderModificationGroup
    {
        // This number is limited by the device CoreApplication
        internal const int pjlJobNameMaxByteCount = 64;
        // This line can contains topics (from print request), username, job id,... 
        // A size of 32 is large enought to ensure that the line isn't too long
        internal const int jobAttrTitleMaxByteCount = 32;

        public FujiXeroxPjlModifications(PrintRequest printRequest)
        {
            Modifications = new List<Spooler.JobModification.HeaderModification.HeaderModification>();

            var jobTitle = ToPjlText(printRequest.PrintJob.JobTitle);

            // Truncation is by bytes in the printer's job encoding, not by characters, since the
            // byte limit is what the device checks.
            Modifications.ReplaceQuotedValue("JOBNAME", 
                jobTitle.Truncate(pjlJobNameMaxByteCount, printRequest.Printer.JobEncoding));

            Modifications.ReplaceValue("JOBATTR=\"@ACNA", 
                jobTitle.Truncate(jobAttrTitleMaxByteCount, printRequest.Printer.JobEncoding) + "\"");

            Modifications.ReplaceValue("JOBATTR=\"@JOAU", ToPjlText(printRequest.User.UserName) + "\"");
            Modifications.ReplaceValue("JOBATTR=\"@DAID", printRequest.PrintJob.JobId + "\"");
            // The DNAME comment receives the full title, not truncated.
            Modifications.Replace(@"^@PJL\s+COMMENT\s+DNAME", "@PJL COMMENT DNAME=\"" + jobTitle + "\"");
        }

        private static string ToPjlText(string value) =>
            new string(value.Where(c => c != '"' && !char.IsControl(c)).ToArray());

        public List<Spooler.JobModification.HeaderModification.HeaderModification> Modifications { get; }

        public string InsertionLinePrefix => "@PJL ENTER";
    }
}
