/*
 * Rewrites the PostScript copy count when finishing options are applied in PJL mode and a copy
 * count is set.
 */
using System.Collections.Generic;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
{
    public class EpsonPsModifications : IHeaderModificationGroup
    {
        public EpsonPsModifications(PrintRequest request)
        {
            Modifications = new List<Spooler.JobModification.HeaderModification.HeaderModification>();

            if (request.IppDeliveryFinishingOptionsApplicationMode == FinishingOptionsApplicationMode.Pjl)
            {
                AddFinishingOptions(request);
            }
        }

        public string? StopDoingModificationsAfterThis { get; }

        public List<Spooler.JobModification.HeaderModification.HeaderModification> Modifications { get; }

        public string InsertionLinePrefix => "%%EndSetup";

        private void AddFinishingOptions(PrintRequest request)
        {
            // Without a copy count the group stays empty.
            if (request.PrintJob.FinishingOptions is not { CopiesCount: { } copiesCount })
            {
                return;
            }

            // With the flag false, both edits only rewrite existing lines: nothing is inserted at
            // %%EndSetup, and HeaderModifier drops the group at that line, so only earlier lines
            // are matched. For example, 2 copies turns NumCopies 5 into NumCopies 2.
            Modifications.Replace(@"NumCopies \d+", $"NumCopies {copiesCount}", addWhenNotFoundBeforeInsertionLine: false);
            Modifications.Replace(@"\d+\s\s/languagelevel where \{pop languagelevel\}\{1\} ifelse",
                copiesCount + "  /languagelevel where {pop languagelevel}{1} ifelse", addWhenNotFoundBeforeInsertionLine: false);
        }
    }
}
