 /*
  * Turns each find/replace pair from the job's finishing options into one header rule, keeping the
  * list order; an empty list leaves Modifications empty.
  */
 using System.Collections.Generic;
using System.Text.RegularExpressions;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
 {
     internal class RbePjlModifications : IHeaderModificationGroup
     {
         public RbePjlModifications(PrintRequest request)
         {
             Modifications = new List<HeaderModification>();

             foreach (var pjlReplace in request.PrintJob.FinishingOptions.PjlReplace)
             {
                 // Escaping makes Find match literally, and the ".*" prefix lets the match start
                 // after any other text on the line.
                 Modifications.Replace(".*" + Regex.Escape(pjlReplace.Find), pjlReplace.Replace, pjlReplace.AddWhenNotFound);
             }
         }

         public List<HeaderModification> Modifications { get; }
         public string InsertionLinePrefix => "@PJL ENTER";
     }
 }
