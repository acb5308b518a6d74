/*
 * Runs the shared parse flow for formats opened through the Mako wrapper. A subclass supplies the
 * file format, the file is opened as an assembly, and its document yields page count, copies,
 * duplex, and each page's colour and size. Pages are grouped by size in millimetres, and each size
 * gets two page groups, black-and-white and colour, both with empty coverage. A failure to open in
 * the requested format and any other error are logged separately, and both yield null.
 */
namespace Parser.Parsers;

using InputParameters;
using Mako.Wrapper;
using Microsoft.Extensions.Logging;
using Spooler.Domain;


internal abstract class MakoParser
    : IParser
{
    protected readonly ILogger logger;
    private readonly IMakoInstance makoInstance;

    protected MakoParser(IMakoInstance makoInstance, ILogger logger)
    {
        this.makoInstance = makoInstance;
        this.logger = logger;
    }

    public PrintJobProperties? Parse(
        string pathToJob,
        IEnumerable<JobLanguage> jobLanguages,
        bool skipColorAnalysis)
    {
        this.logger.LogDebug("Parsing {PathToJob} job started.", pathToJob);
        try
        {
            using (var assembly = this.makoInstance.Open(pathToJob, this.FileFormat))
            using (var document = assembly.GetDocument(skipColorAnalysis: skipColorAnalysis))
            {
                var numberOfPages = document.GetPageCount();
                var isPrintedInColor = document.GetColorPageCount() > 0;
                var duplex = document.IsDocumentDuplex();
                var copies = document.GetCopiesCount();

                // Groups page indices by converted size while keeping only each page's colour flag
                // as the element, so every dictionary value is a list of booleans.
                var paperFormatGroups = Enumerable.Range(start: 0, count: document.GetPageCount())
                    .GroupBy(
                        pageIndex => ToPaperSize(document.GetPageSize(pageIndex)),
                        pageIndex => document.IsPageColor(pageIndex))
                    .ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());

                var paperFormats = new List<PaperFormat>();

                foreach (var paperSizeFormat in paperFormatGroups.Keys)
                {
                    var pageGroups = new List<PageGroup>();
                    var colorPages = paperFormatGroups[paperSizeFormat]
                        .Count(color => color);
                    var monochromePages = paperFormatGroups[paperSizeFormat].Count - colorPages;

                    // Both groups are added even when one count is zero; for example, a size with
                    // 3 pages of which 1 is colour gives BlackAndWhite 2 and Color 1.
                    pageGroups.Add(
                        new PageGroup(PageColor.BlackAndWhite, monochromePages, new ColorCoverage()));
                    pageGroups.Add(new PageGroup(PageColor.Color, colorPages, new ColorCoverage()));

                    paperFormats.Add(
                        new PaperFormat(
                            paperSizeFormat,
                            paperFormatGroups[paperSizeFormat].Count,
                            pageGroups));
                }

                this.logger.LogDebug(
                    "Parsing job {PathToJob} finished successfully.", pathToJob);

                return new PrintJobProperties(numberOfPages, copies, duplex, isPrintedInColor, paperFormats, new List<JobLanguage>(jobLanguages));
            }
        }
        catch (MakoDllException e)
        {
            // MakoDllException is handled before the general catch, so it is logged as a likely
            // format mismatch rather than as a generic parse error.
            this.logger.LogError(
                e,
                "Opening {PathToJob} with {FileFormat} failed. Job is probably in different format.",
                pathToJob,
                this.FileFormat);
            return null;
        }
        catch (Exception e)
        {
            this.logger.LogError(e, "Error parsing the job {JobPath}.", pathToJob);
            return null;
        }
    }

    private static PaperSize ToPaperSize(MakoSize pageSize)
    {
        // Page sizes are taken as 96 units per inch and converted to whole millimetres by
        // truncation; for example, 816 × 1056 gives 215 × 279.
        var paperSizeWidthMm = (int)(pageSize.width / 96.0 * 25.4);
        var paperSizeHeightMm = (int)(pageSize.height / 96.0 * 25.4);
        return new PaperSize(width: paperSizeWidthMm, height: paperSizeHeightMm);
    }

    protected abstract FileFormat FileFormat { get; }
}
