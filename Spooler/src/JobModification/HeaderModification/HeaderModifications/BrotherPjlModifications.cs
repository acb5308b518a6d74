/*
 * Sets the PJL USERNAME and LOGINUSER values to the request's user name, after cleaning the name
 * with ToPjlText.
 */
using System.Collections.Generic;
using System.Linq;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
{
    internal class BrotherPjlModifications : IHeaderModificationGroup
    {
        public BrotherPjlModifications(PrintRequest printRequest)
        {
            Modifications = new List<Spooler.JobModification.HeaderModification.HeaderModification>();
            var userName = ToPjlText(printRequest.User.UserName);
            Modifications.ReplaceQuotedValue("USERNAME", userName);
            Modifications.ReplaceQuotedValue("LOGINUSER", userName);
        }

        /// <summary>
        /// Drops double quotes and control characters so the name cannot end the quoted value or
        /// break the line; for example, Jo"e becomes Joe.
        /// </summary>
        private static string ToPjlText(string value) =>
            new string(value.Where(c => c != '"' && !char.IsControl(c)).ToArray());

        public List<Spooler.JobModification.HeaderModification.HeaderModification> Modifications { get; }

        public string InsertionLinePrefix => "@PJL ENTER";
    }
}
