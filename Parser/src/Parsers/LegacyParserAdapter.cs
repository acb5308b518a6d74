/*
 * Adapts the legacy page-by-page parser to IParser. The job file is read through the injected file
 * system, and each page's properties are collected. Job totals are then derived from those pages,
 * along with groups by paper size and, within each size, by page colour. Any exception during
 * opening, parsing or aggregation is logged and turned into a null result.
 */
namespace Parser.Parsers;

using global::Parser.InputParameters;
using global::LegacyParser;
using global::Spooler.Domain;
using Microsoft.Extensions.Logging;
using System.IO.Abstractions;
using JobLanguage = global::Spooler.Domain.JobLanguage;

internal class LegacyParserAdapter
    : IParser
{
    private readonly IFileSystem fileSystem;
    private readonly ILegacyParser legacyParser;
    protected readonly ILogger logger;

    public LegacyParserAdapter(
        ILegacyParser legacyParser,
        ILogger<LegacyParserAdapter> logger,
        IFileSystem fileSystem)
    {
        this.legacyParser = legacyParser;
        this.logger = logger;
        this.fileSystem = fileSystem;
    }

    public PrintJobProperties? Parse(
        string pathToJob,
        IEnumerable<JobLanguage> jobLanguages,
        bool skipColorAnalysis)
    {
        this.logger.LogDebug("Parsing {PathToJob} job started.", pathToJob);
        try
        {
            List<PageProperties> pageProperties;
            using (var file = this.fileSystem.File.OpenRead(pathToJob))
            using (this.legacyParser)
            {
                // ToList runs the whole enumeration while the stream and the legacy parser are
                // still open, because both are disposed when the using block ends and nothing may
                // be read from them afterwards.
                pageProperties = this.legacyParser.Parse(file)
                    .ToList();
            }

            var numberOfPages = pageProperties.Count;
            // Copies and duplex come from the first page only; an empty page list gives 0 copies
            // and non-duplex.
            var copies = (int)pageProperties.Select(p => p.Copies)
                .FirstOrDefault();

            var duplex = pageProperties.Select(p => p.Duplex != PageDuplex.None)
                .FirstOrDefault();
            var isPrintedInColor = pageProperties.Any(p => p.IsColor);

            // Width and height are cast to int before grouping, so fractional parts are dropped;
            // for example, 210.9 and 210.2 both fall into width 210.
            var paperFormats = pageProperties
                .GroupBy(p => new PaperSize((int)p.PaperWidth, (int)p.PaperHeight))
                .Select(
                    sameSizePagesGroup => new PaperFormat(
                        sameSizePagesGroup.Key,
                        sameSizePagesGroup.Count(),
                        ToPageGroupsByPageColor(sameSizePagesGroup).ToList()));

            return new PrintJobProperties(
                pageCount: numberOfPages,
                copiesCount: copies,
                isDuplex: duplex,
                isColor: isPrintedInColor,
                paperFormats: paperFormats.ToList(),
                jobLanguages: new List<JobLanguage>(jobLanguages));
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "Error parsing the job {JobPath}.", pathToJob);
            return null;
        }
    }

    private static IEnumerable<PageGroup> ToPageGroupsByPageColor(
        IEnumerable<PageProperties> sameSizePagesGroup)
    {
        return sameSizePagesGroup
            .GroupBy(PagePropertiesToPageColor)
            .Select(
                group => new PageGroup(
                    group.Key,
                    group.Count(),
                    SumColorCoverage(group.Select(PagePropertiesToColorCoverage))));
    }

    private static PageColor PagePropertiesToPageColor(PageProperties pageProperties)
    {
        // Pages whose coverage values are not valid fall back to the page's own colour flag
        // instead of being classified from their C, M, Y, K and grey coverage.
        if (pageProperties.IsCoverageValid == false)
        {
            return pageProperties.IsColor ? PageColor.Color : PageColor.BlackAndWhite;
        }

        return PagePropertiesToColorCoverage(pageProperties).GetPageColor();
    }

    private static ColorCoverage PagePropertiesToColorCoverage(PageProperties pageProperties)
    {
        return new ColorCoverage(
            c: pageProperties.C,
            m: pageProperties.M,
            y: pageProperties.Y,
            k: pageProperties.K,
            grey: pageProperties.Grey,
            area: pageProperties.Area);
    }

    private static ColorCoverage SumColorCoverage(IEnumerable<ColorCoverage> colorCoverages)
    {
        // Aggregate without a seed throws on an empty sequence, but GroupBy never yields an empty
        // group, so each call receives at least one coverage.
        return colorCoverages.Aggregate(
            (item, accumulator) => item + accumulator);
    }
}
