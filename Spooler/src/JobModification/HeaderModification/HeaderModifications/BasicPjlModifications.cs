/*
 * Builds the generic PJL header edits from a print request's finishing options, but only when the
 * request applies finishing options in PJL mode; otherwise the list stays empty. The constructor
 * fills Modifications in a fixed order: sides, then forced black-and-white, then copies. Each step
 * adds entries through the ReplaceValue helper, keyed by a PJL variable name. HeaderModifier later
 * applies them to lines before the first line starting with "@PJL ENTER".
 */
using System.Collections.Generic;
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification.HeaderModifications
{
    public class BasicPjlModifications : IHeaderModificationGroup
    {
        public BasicPjlModifications(PrintRequest printRequest)
        {
            Modifications = new List<Spooler.JobModification.HeaderModification.HeaderModification>();

            var finishingOptions = printRequest.PrintJob.FinishingOptions;
            var vendor = printRequest.Printer.Vendor;

            if (printRequest.IppDeliveryFinishingOptionsApplicationMode == FinishingOptionsApplicationMode.Pjl)
            {
                if (finishingOptions.Side != SideFinishingOption.Unset)
                {
                    ApplySide(finishingOptions.Side, vendor);
                }

                if (finishingOptions.ForceBw)
                {
                    ApplyForceBw();
                }

                // Copies are left alone when the request reports the job will contain Xcpt, so no
                // COPIES or QTY entry is added in that case.
                if (finishingOptions.CopiesCount.HasValue && !printRequest.JobWillContainXcpt())
                {
                    ApplyCopies(finishingOptions.CopiesCount.Value, vendor);
                }
            }
        }

        public List<Spooler.JobModification.HeaderModification.HeaderModification> Modifications { get; }

        public string InsertionLinePrefix => "@PJL ENTER";

        /// <summary>
        /// Mixed sets DUPLEX to OFF, duplex sides go through ApplyDuplex, and any other side adds
        /// nothing.
        /// </summary>
        private void ApplySide(SideFinishingOption sideModification, PrinterVendor vendor)
        {
            if (sideModification == SideFinishingOption.Mixed)
            {
                Modifications.ReplaceValue("DUPLEX", "OFF");
            }
            else if (sideModification.IsDuplex())
            {
                ApplyDuplex(sideModification, vendor);
            }
        }

        private void ApplyDuplex(SideFinishingOption sideModification, PrinterVendor vendor)
        {
            Modifications.ReplaceValue("DUPLEX", "ON");

            // Brother printers get only DUPLEX, with no BINDING entry.
            if (vendor == PrinterVendor.Brother)
            {
                return;
            }

            if (sideModification == SideFinishingOption.DuplexLongEdge)
            {
                Modifications.ReplaceValue("BINDING", "LONGEDGE");
            }
            else if (sideModification == SideFinishingOption.DuplexShortEdge)
            {
                Modifications.ReplaceValue("BINDING", "SHORTEDGE");
            }
        }

        /// <summary>
        /// Forcing black-and-white sets three variables together: one color plane, grayscale
        /// rendering and BW color mode.
        /// </summary>
        private void ApplyForceBw()
        {
            Modifications.ReplaceValue("PLANESINUSE", "1");
            Modifications.ReplaceValue("RENDERMODE", "GRAYSCALE");
            Modifications.ReplaceValue("COLORMODE", "BW");
        }

        /// <summary>
        /// The vendor decides which copy variables are set. For example, 3 copies on Kyocera gives
        /// COPIES 1 and QTY 3, on Lexmark only COPIES 3, and on any vendor not listed both COPIES 3
        /// and QTY 3.
        /// </summary>
        private void ApplyCopies(int copies, PrinterVendor vendor)
        {
            switch (vendor)
            {
                case PrinterVendor.Kyocera:
                case PrinterVendor.Utax:
                case PrinterVendor.Triumph:
                case PrinterVendor.Mita:
                case PrinterVendor.KyoceraMslt:
                case PrinterVendor.UtaxMslt:
                case PrinterVendor.TriumphMslt:
                case PrinterVendor.MitaMslt:
                    Modifications.ReplaceValue("COPIES", "1");
                    Modifications.ReplaceValue("QTY", $"{copies}");
                    break;
                case PrinterVendor.Lexmark:
                case PrinterVendor.Dell:
                    Modifications.ReplaceValue("COPIES", $"{copies}");
                    break;
                default:
                    Modifications.ReplaceValue("COPIES", $"{copies}");
                    Modifications.ReplaceValue("QTY", $"{copies}");
                    break;
            }
        }
    }
}
