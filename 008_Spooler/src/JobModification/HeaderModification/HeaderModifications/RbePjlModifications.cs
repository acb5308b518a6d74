 using System.Collections.Generic;
using System.Text.RegularExpressions;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
 {
     internal class RbePjlModifications : IHeaderModificationGroup
     {
         public RbePjlModifications(PrintRequest request)
         {
             Modifications = new List<Domain.HeaderModification>();

             foreach (var pjlReplace in request.PrintJob.FinishingOptions.PjlReplace)
             {
                 Modifications.Replace(".*" + Regex.Escape(pjlReplace.Find), pjlReplace.Replace, pjlReplace.AddWhenNotFound);
             }
         }

         public List<Domain.HeaderModification> Modifications { get; }
         public string InsertionLinePrefix => "@PJL ENTER";
     }
 }
