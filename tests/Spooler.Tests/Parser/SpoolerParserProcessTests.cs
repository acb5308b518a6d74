using Microsoft.Extensions.DependencyInjection;
using Spooler.Domain;
using Spooler.JobModification;
using Spooler.Options;
using Spooler.ParserProcessWrapper;
using Xunit;

namespace Spooler.Tests.Parser;

public class SpoolerParserProcessTests
{
    private static ServiceProvider SpoolerServices()
    {
        var services = new ServiceCollection().AddLogging()
            .Configure<JobReceivingOptions>(options => options.PathToParser = AppContext.BaseDirectory)
            .Configure<JobAnalysisOptions>(_ => { });
        services.InstallJobAnalysis();
        services.InstallModifier();
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// The spooler's own registrations start the built Parser (found through PathToParser) on a
    /// stored job, read its analysis and have it render the preview.
    /// </summary>
    [Fact]
    public async Task ParserProcess_AnalysesAStoredJobAndRendersItsPreview()
    {
        var directory = Directory.CreateTempSubdirectory("spooler-parser").FullName;
        var job = Path.Combine(directory, "job 1.ps");
        var preview = Path.Combine(directory, "preview.png");
        File.WriteAllText(job, "%!PS-Adobe-3.0\n%%Pages: 2\n%%DocumentMedia: Letter 612 792 0 () ()\n%%EndComments\n%%Page: 1 1\nshowpage\n%%Page: 2 2\nshowpage\n");
        using var provider = SpoolerServices();
        var parserProcess = provider.GetRequiredService<IParserProcess>();
        JobLanguage[] languages = [JobLanguage.Pjl, JobLanguage.PostScript];

        var properties = await parserProcess.AnalyzeJob(job, languages, CancellationToken.None);
        var rendered = await parserProcess.RenderJobPreview(job, preview, languages, 36, CancellationToken.None);

        Assert.Equal(2, properties!.PageCount);
        Assert.Equal((215, 279), (properties.PaperFormats.Single().Size.Width, properties.PaperFormats.Single().Size.Height));
        Assert.Equal(languages, properties.JobLanguages);
        Assert.True(rendered);
        Assert.True(new FileInfo(preview).Length > 0);
        Directory.Delete(directory, true);
    }

    /// <summary>
    /// The spooler's modify launcher passes an A4 job of several languages to Parser modify, asking
    /// for A3, and the job it streams back reads as A3 through the spooler's own parse path.
    /// </summary>
    [Fact]
    public async Task JobStreamModifier_StreamsAJobOfSeveralLanguagesThroughParserModify()
    {
        using var provider = SpoolerServices();
        var directory = Directory.CreateTempSubdirectory("spooler-modify").FullName;
        var job = Path.Combine(directory, "job.prn");
        var info = new JobInfo2D();
        JobLanguage[] languages = [JobLanguage.Pjl, JobLanguage.Pcl];
        info.Properties.JobLanguages = [.. languages];
        var resize = new ModificationByParser(Resize: PageSize.A3.ToDimensions());

        using var modification = provider.GetRequiredService<IJobStreamModifier>().ModifyJobStream(
            new Job(info, new MemoryStream("\u001BE\u001B&l26AReport\f\u001BE"u8.ToArray())), resize);
        await using (var output = File.Create(job))
        {
            await modification.ModifiedJobStream.CopyToAsync(output);
        }
        await modification.Writing;
        var properties = await provider.GetRequiredService<IParserProcess>().AnalyzeJob(job, languages, CancellationToken.None);

        Assert.Equal((297, 420), (properties!.PaperFormats.Single().Size.Width, properties.PaperFormats.Single().Size.Height));
        Directory.Delete(directory, true);
    }
}
