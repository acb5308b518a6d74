 /*
  * Sets AUTHENTICATIONUSERNAME to the user name and job id joined by a pipe, for example "u1|42",
  * and forces USERCODE to the fixed value "0".
  */
 using System.Collections.Generic;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
 {
     internal class RicohSopPjlModifications : IHeaderModificationGroup
     {
         public RicohSopPjlModifications(Domain.PrintRequest printRequest)
         {
             Modifications = new List<HeaderModification>();

             Modifications.ReplaceQuotedValue("AUTHENTICATIONUSERNAME", printRequest.User.UserName + "|" + printRequest.PrintJob.JobId);
             Modifications.ReplaceQuotedValue("USERCODE", "0");
         }

         public List<HeaderModification> Modifications { get; }
         public string InsertionLinePrefix => "@PJL ENTER";
     }
 }
