 /*
  * Builds the PJL header rules for this group from one print request. The LJOBINFO line is
  * rewritten with the requesting user and a fixed HOSTID. The USERID, USERNAME and JOBNAME values
  * receive the user name and job id. LCOLORMODEL is forced to BLACK only when finishing is applied
  * through PJL and the job asks for black and white.
  */
 using System.Collections.Generic;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
 {
     internal class LexmarkPjlModifications : IHeaderModificationGroup
     {
         public const int JobTitleMaxlength = 50;

         public LexmarkPjlModifications(PrintRequest printRequest)
         {
             Modifications = new List<HeaderModification>();

             var userName = printRequest.User.UserName;
             Modifications.Replace("^@PJL\\s+LJOBINFO\\s+USERID", $"@PJL LJOBINFO USERID = \"{userName}\" HOSTID = \"WelsaRio\"");

             Modifications.ReplaceQuotedValue("USERID", userName);
             Modifications.ReplaceQuotedValue("USERNAME", userName);
             // JOBNAME receives the job id, not the job title.
             Modifications.ReplaceQuotedValue("JOBNAME", printRequest.PrintJob.JobId);

             if (printRequest.IppDeliveryFinishingOptionsApplicationMode == FinishingOptionsApplicationMode.Pjl && printRequest.PrintJob.FinishingOptions.ForceBw)
             {
                 Modifications.ReplaceValue("LCOLORMODEL", "BLACK");
             }
         }

         public List<HeaderModification> Modifications { get; }
         public string InsertionLinePrefix => "@PJL ENTER";
     }
 }
