using System.Runtime.CompilerServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Pipeline;
using Pipeline.Context;
using Pipeline.Groups;
using Pipeline.Steps;
using Spooler.Domain;
using Spooler.JobServiceCommunication.Commands;
using Spooler.Options;
using Spooler.ReceivingPipeline;
using Xunit;

namespace Spooler.Tests.ClientMode;

/// <summary>
/// Which chain ReceivingPipelineFactory builds for a spooler mode; the steps are
/// only recorded by name, not built.
/// </summary>
public class SpoolerModeTests
{
    [Fact]
    public void TheSpoolingClientAndCloudModesGetTheirChains()
    {
        // One mode from each group of case labels that share a chain.
        var expected = new Dictionary<SpoolerMode, string>
        {
            [SpoolerMode.ClientSpooling] = "spooling", [SpoolerMode.ClientNonSpooling] = "client", [SpoolerMode.Remote] = "cloud",
        };

        foreach (var (mode, chain) in expected)
        {
            foreach (var job in new JobInfo[] { new JobInfo2D(), new JobInfo3D() })
            {
                // The client chains send the data to the server spooler; only the cloud chains copy it into the job store.
                var steps = Chain(mode, connected: true, offlinePrint: true, job);
                Assert.Equal((mode, chain), (mode, steps.Contains("SendJobDataStep") ? "client" : steps.Contains("SaveJobDataStep") ? "cloud" : "spooling"));
            }
        }
    }

    [Fact]
    public void OnlyAnOfflineClientWithOfflinePrintingGetsTheEmergencyChain()
    {
        Assert.Contains("SaveEmergencyJobInfoStep", Chain(SpoolerMode.Multiuser, connected: false, offlinePrint: true, new JobInfo2D()));
        // A 3D archive is analysed as one, not by the header and 2D analysis steps.
        Assert.Equal(new[] { "Job3DAnalysisStep", "SaveEmergencyJobInfoStep", "NotifyUserAboutEmergencyPrintStep", "SerialPipelineStepGroup" },
            Chain(SpoolerMode.Multiuser, connected: false, offlinePrint: true, new JobInfo3D()));
        Assert.DoesNotContain("SaveEmergencyJobInfoStep", Chain(SpoolerMode.Multiuser, connected: false, offlinePrint: false, new JobInfo2D()));
        Assert.DoesNotContain("SaveEmergencyJobInfoStep", Chain(SpoolerMode.Server, connected: false, offlinePrint: true, new JobInfo2D()));
    }

    [Fact]
    public void TheClientChainGetsTheTokenBeforeItSendsThe3DJobData()
    {
        // Steps are recorded in creation order; SendJobDataStep needs the token in the context when it starts.
        Assert.Equal("GetAccessTokenStep", Chain(SpoolerMode.ClientNonSpooling, connected: true, offlinePrint: true, new JobInfo3D())[0]);
    }

    private static List<string> Chain(SpoolerMode mode, bool connected, bool offlinePrint, JobInfo job)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["SpoolerOptions:Mode"] = mode.ToString(),
            ["SpoolerOptions:OfflinePrintEnabled"] = offlinePrint.ToString(),
        }).Build();
        var services = new ServiceCollection();
        services.ConfigureOptionsUpdatedMonitor<SpoolerOptions>(configuration.GetSection("SpoolerOptions"));
        var steps = new RecordingStepFactory();
        var factory = new ReceivingPipelineFactory(steps, new CommandReceiving(connected),
            services.BuildServiceProvider().GetRequiredService<IOptionsModifiedMonitor<SpoolerOptions>>());
        var context = new PipelineContext();
        context.Items["JobInfo"] = job;

        factory.Create(context);
        return steps.Names;
    }

    private sealed class RecordingStepFactory : IPipelineStepFactory
    {
        public List<string> Names { get; } = new();

        public TStep Create<TStep>() where TStep : PipelineStep => Record<TStep>();

        public TStep Create<TStep>(string stepName) where TStep : PipelineStep => Record<TStep>();

        public TStep Create<TStep>(params PipelineStep[] steps) where TStep : PipelineStepGroup => Record<TStep>();

        private TStep Record<TStep>()
        {
            Names.Add(typeof(TStep).Name);
            return (TStep)RuntimeHelpers.GetUninitializedObject(typeof(TStep));
        }
    }

    private sealed class CommandReceiving(bool connected) : ICommandReceivingService
    {
        public bool IsConnected => connected;

        public Task Start(CancellationToken cancellationToken) => Task.CompletedTask;

        public Task Stop(CancellationToken cancellationToken) => Task.CompletedTask;

        public Task Reconnect(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
