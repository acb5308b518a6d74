/*
 * Splits a print job's requested changes between the job parser and the printer. If the job has no
 * finishing options, nothing is changed. Otherwise resize and reorientation always go to the
 * parser. The page range goes to the parser when the job's languages include PostScript, and to
 * the printer otherwise. The two records carry the result.
 */
using Spooler.Domain;

namespace Spooler.JobModification
{
    public class JobModificationDecider : IJobModificationDecider
    {
        public JobModificationDecision MakeDecision(PrintJob printJob)
        {
            var finishingOptions = printJob.FinishingOptions;
            if (finishingOptions == null)
            {
                return new JobModificationDecision(
                    new ModificationByParser(
                        Resize: null,
                        Reorient: PageOrientation.Unset,
                        ApplyPageRange: null),
                    new ModificationByPrinter(null));
            }

            // A null language list counts as having no PostScript, which sends the page range to
            // the printer.
            var supportsH2Extensions = printJob.JobLanguages?.Contains(JobLanguage.PostScript) ?? false;

            var (resize, reorient, pageRangeForParser) =
                (finishingOptions.PageSize.ToDimensions(),
                    finishingOptions.PageOrientation,
                    supportsH2Extensions ? finishingOptions.PageRange : null);
            // Exactly one side receives the page range; the other gets null, so pages are never
            // filtered twice.
            var pageRangeForPrinter = supportsH2Extensions ? null : finishingOptions.PageRange;

            return new JobModificationDecision(
                new ModificationByParser(resize,
                    reorient,
                    pageRangeForParser),
                new ModificationByPrinter(pageRangeForPrinter));
        }
    }

    public record JobModificationDecision(
        ModificationByParser ByParser,
        ModificationByPrinter ByPrinter)
    {
    }

    public record ModificationByParser(
        PageDimensions? Resize = null,
        PageOrientation Reorient = PageOrientation.Unset,
        PageRange? ApplyPageRange = null)
    {
    }
}
