 /*
  * Writes user and job identity into the PJL header. HOLD is switched off and USERNAME gets the
  * user name. JOBNAME gets the job title, cut short so that the title plus a "__" and job id
  * suffix stays within pjlJobNameMaxlength characters. Three COMMENT lines are also rewritten with
  * the untruncated title and the user name.
  */
 using System.Collections.Generic;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
 {
     internal class SamsungPjlModifications : IHeaderModificationGroup
     {
         internal const int pjlJobNameMaxlength = 78;

         public SamsungPjlModifications(PrintRequest printRequest)
         {
             string jobNameSuffix = "__" + printRequest.PrintJob.JobId;
             // The suffix length counts characters: job id "12345" gives a 7-character suffix,
             // leaving 78 - 7 = 71 for the title.
             var jobNameMaxByteLength = pjlJobNameMaxlength - jobNameSuffix.Length;
             var jobName = printRequest.PrintJob.JobTitle.Truncate(jobNameMaxByteLength) + jobNameSuffix;

             Modifications = new List<HeaderModification>();

             Modifications.ReplaceValue("HOLD", "OFF");
             Modifications.ReplaceQuotedValue("USERNAME", printRequest.User.UserName);
             Modifications.ReplaceQuotedValue("JOBNAME", jobName);

             //for reports
             Modifications.Replace(@"^@PJL\s+SET\s+COMMENT\s+DOCNAME\s*=", "@PJL SET COMMENT DOCNAME=\"" + printRequest.PrintJob.JobTitle + "\"");
             Modifications.Replace(@"^@PJL\s+SET\s+COMMENT\s+USERNAME\s*=", "@PJL SET COMMENT USERNAME=\"" + printRequest.User.UserName + "\"");
             Modifications.Replace(@"^@PJL\s+SET\s+COMMENT\s+""Username:", "@PJL SET COMMENT \"Username: " + printRequest.User.UserName + "\"");
         }

         public List<HeaderModification> Modifications { get; }
         public string InsertionLinePrefix => "@PJL ENTER";
     }
 }
