using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Pipeline;
using Pipeline.Context;
using Pipeline.Groups;
using Pipeline.Steps;
using Spooler.Domain;
using Spooler.JobReception;
using Spooler.JobReception.Store;
using Spooler.Options;
using Spooler.ParserProcessWrapper;
using Spooler.ReceivingPipeline.Installers;
using Spooler.ReceivingPipeline.Steps;
using Xunit;

namespace Spooler.Tests.Jobs;

public class ReceivingPipelineTests : IDisposable
{
    private readonly string jobStorePath = Path.Combine(Path.GetTempPath(), "spooler-jobs-" + Guid.NewGuid());

    public void Dispose() => Directory.Delete(jobStorePath, true);

    /// <summary>
    /// The server chain's analysis part (header analysis, job analysis without rendering, saving the
    /// job info) built from the spooler's own registrations, over a job already in the reception
    /// cache.
    /// </summary>
    private async Task<(global::Pipeline.Pipeline Pipeline, IJobStore Store)> Receive(JobInfo2D jobInfo, string data)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["JobStoreOptions:Path"] = jobStorePath,
            ["JobStoreOptions:DiskSpaceMonitoringEnabled"] = "false",
            ["JobReceivingOptions:JobAnalysisResolution"] = "NO_RENDERING",
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.ConfigureOptionsUpdatedMonitor<JobStoreOptions>(configuration.GetSection("JobStoreOptions"));
        services.ConfigureOptionsUpdatedMonitor<JobReceivingOptions>(configuration.GetSection("JobReceivingOptions"));
        services.InstallJobAnalysis();
        services.InstallJobStore(SpoolerMode.Server);
        services.InstallPipeline(new JobReceivingOptions { JobProcessingConcurrency = 0 });
        var provider = services.BuildServiceProvider();

        await provider.GetRequiredService<IJobReceptionCache>()
            .SaveJobData(jobInfo.Id, new MemoryStream(Encoding.ASCII.GetBytes(data)), CancellationToken.None);
        // The analysis and save steps are internal to the spooler, so they are looked up by name.
        PipelineStep Step(string name) =>
            (PipelineStep)provider.GetRequiredService(typeof(JobHeaderAnalysisStep).Assembly.GetType("Spooler.ReceivingPipeline.Steps." + name)!);
        var pipeline = new global::Pipeline.Pipeline(Guid.NewGuid(), provider.GetRequiredService<IPipelineStepFactory>()
            .Create<SerialPipelineStepGroup>(Step(nameof(JobHeaderAnalysisStep)), Step("JobAnalysisStep"), Step("SaveJobInfoStep")));
        var context = new PipelineContext();
        context.Items["JobInfo"] = jobInfo;
        await pipeline.Execute(context, CancellationToken.None);
        return (pipeline, provider.GetRequiredService<IJobStore>());
    }

    [Fact]
    public async Task APjlJobIsAnalysedFromItsHeaderAndItsInfoStored()
    {
        var jobInfo = new JobInfo2D { Id = Guid.NewGuid(), Title = "report", QueueName = "secure", ReceivedUserName = "alice" };
        const string job = "\x1b%-12345X@PJL JOB\n@PJL SET COPIES=3\n@PJL SET RENDERMODE=GRAYSCALE\n" +
                           "@PJL ENTER LANGUAGE=PCL\n\x1bE Hello\x0c\x1bE\x1b%-12345X";

        var (pipeline, store) = await Receive(jobInfo, job);

        Assert.True(pipeline.State.IsSuccessful());
        var stored = Assert.IsType<JobInfo2D>(await store.GetJobInfo(jobInfo.Id, CancellationToken.None));
        Assert.Equal(new[] { JobLanguage.Pjl, JobLanguage.Pcl }, stored.Properties.JobLanguages);
        Assert.Equal(3, stored.Properties.CopiesCount);
        Assert.False(stored.Properties.IsColor);
        Assert.Equal("alice", stored.ReceivedUserName);
    }

    [Theory]
    [InlineData("just some text\n")]
    [InlineData("")]
    public async Task AJobWithAnUnknownHeaderGetsTheConfiguredDefaultLanguage(string job)
    {
        var jobInfo = new JobInfo2D { Id = Guid.NewGuid(), Title = "plain" };

        var (pipeline, store) = await Receive(jobInfo, job);

        Assert.True(pipeline.State.IsSuccessful());
        var stored = Assert.IsType<JobInfo2D>(await store.GetJobInfo(jobInfo.Id, CancellationToken.None));
        Assert.Equal(new[] { new JobReceivingOptions().DefaultJobLanguage }, stored.Properties.JobLanguages);
    }
}
