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
    /// The spooler's modify launcher passes a job of several languages to Parser modify and reads
    /// back the job it streams through.
    /// </summary>
    [Fact]
    public async Task JobStreamModifier_StreamsAJobOfSeveralLanguagesThroughParserModify()
    {
        using var provider = SpoolerServices();
        byte[] data = [0x1B, 0x45, 0x00, 0xFF, 0x0C, 0x20];
        var info = new JobInfo2D();
        info.Properties.JobLanguages = [JobLanguage.Pjl, JobLanguage.PclXl];
        var resize = new ModificationByParser(Resize: new PageDimensions(1122.5, 793.7));

        using var modification = provider.GetRequiredService<IJobStreamModifier>().ModifyJobStream(new Job(info, new MemoryStream(data)), resize);
        var output = new MemoryStream();
        await modification.ModifiedJobStream.CopyToAsync(output);
        await modification.Writing;

        Assert.Equal(data, output.ToArray());
    }
}
