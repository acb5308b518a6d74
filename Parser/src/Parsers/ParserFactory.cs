/*
 * Picks one parser from the job languages by a fixed precedence and resolves it from the service
 * provider. The precedence is PCL XL, XPS, PDF, PostScript, then generic text. A list holding
 * several of these gets the earliest, and a list with none of them, including an empty one, gets
 * the legacy adapter. If resolution throws, the null parser is returned instead.
 */
namespace Parser.Parsers;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Spooler.Domain;

internal class ParserFactory
    : IParserFactory
{
    private readonly ILogger<ParserFactory> logger;
    private readonly IServiceProvider serviceProvider;

    public ParserFactory(
        IServiceProvider serviceProvider,
        ILogger<ParserFactory> logger)
    {
        this.serviceProvider = serviceProvider;
        this.logger = logger;
    }

    public IParser CreateParser(IEnumerable<JobLanguage> jobLanguages)
    {
        this.logger.LogInformation("Creating parser for following job languages {JobLanguages}", jobLanguages);
        IParser parser;
        try
        {
            // Order matters: a job listing both PCL XL and PDF is parsed as PCL XL.
            if (jobLanguages.Contains(JobLanguage.PclXl))
            {
                parser = this.serviceProvider.GetService<MakoPclXlParser>()!;
            }
            else if (jobLanguages.Contains(JobLanguage.Xps))
            {
                parser = this.serviceProvider.GetService<MakoXpsParser>()!;
            }
            else if (jobLanguages.Contains(JobLanguage.Pdf))
            {
                parser = this.serviceProvider.GetService<MakoPdfParser>()!;
            }
            else if (jobLanguages.Contains(
                         JobLanguage.PostScript))
            {
                // GetRequiredService throws when the type is not registered, and the catch below
                // turns that into the null parser.
                parser = this.serviceProvider.GetRequiredService<MakoPostScriptParser>();
            }
            else if (jobLanguages.Contains(
                         JobLanguage.GenericText)) // GenericText parsing is not supported ATM
            {
                parser = this.serviceProvider.GetRequiredService<NullParser>();
            }
            else
            {
                parser = this.serviceProvider.GetService<LegacyParserAdapter>()!;
            }
        }
        catch (Exception e)
        {
            this.logger.LogWarning(
                e,
                "Could not create instance of parser for {JobLanguages} creating default parser",
                jobLanguages);
            // This fallback is resolved outside the try, so a missing NullParser registration
            // propagates to the caller.
            parser = this.serviceProvider.GetRequiredService<NullParser>();
        }

        this.logger.LogDebug(
            "Parser {ParserType} for print job was successfully created.",
            parser.GetType().Name);
        return parser;
    }
}
