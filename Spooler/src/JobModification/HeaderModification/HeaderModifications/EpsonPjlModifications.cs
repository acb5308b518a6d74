/*
 * Renames the PJL job and fills the JobAcct1 attribute with the user name.
 */
using System.Collections.Generic;
using System.Linq;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
{
    public class EpsonPjlModifications : IHeaderModificationGroup
    {
        public string InsertionLinePrefix => "@PJL ENTER";

        public EpsonPjlModifications(PrintRequest request)
        {
            Modifications = new List<Spooler.JobModification.HeaderModification.HeaderModification>();

            // The job id and cleaned title are joined by two underscores; for example, id 42 and
            // title Report give NAME="42__Report".
            Modifications.Replace(@"@PJL\s+JOB", $"@PJL JOB NAME=\"{request.PrintJob.JobId}__{ToPjlText(request.PrintJob.JobTitle)}\"");
            // The key includes the opening quote, so the value supplies the closing one.
            Modifications.ReplaceValue("JOBATTR=\"JobAcct1", ToPjlText(request.User.UserName) + "\"");
        }

        private static string ToPjlText(string value) =>
            new string(value.Where(c => c != '"' && !char.IsControl(c)).ToArray());

        public List<Spooler.JobModification.HeaderModification.HeaderModification> Modifications { get; }
    }
}
