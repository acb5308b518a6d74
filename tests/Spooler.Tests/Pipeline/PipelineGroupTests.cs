using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Pipeline;
using Pipeline.Context;
using Pipeline.Groups;
using Pipeline.Steps;
using Xunit;

namespace Spooler.Tests.Pipeline;

public class PipelineGroupTests
{
    private class RecordingStep : PipelineStep
    {
        public static readonly List<string> Log = new();
        private readonly bool result;
        private readonly bool waitForCancellation;

        public RecordingStep(string name, bool result = true, bool critical = false, bool waitForCancellation = false)
            : base(NullLogger.Instance)
        {
            Name = name;
            this.result = result;
            this.waitForCancellation = waitForCancellation;
            CancelPipelineOnError = critical;
        }

        protected override bool Validate(IPipelineContext context) => true;

        protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            lock (Log) Log.Add(Name);
            if (waitForCancellation)
            {
                await Task.Delay(Timeout.Infinite, cancellationToken);
            }
            return result;
        }
    }

    private static readonly IPipelineStepFactory Factory = new PipelineStepFactory(new ServiceCollection()
        .AddSingleton(typeof(ILogger<>), typeof(NullLogger<>))
        .AddTransient<SerialPipelineStepGroup>()
        .AddTransient<ParallelPipelineStepGroup>()
        .BuildServiceProvider());

    private static global::Pipeline.Pipeline Serial(params PipelineStep[] steps) =>
        new(Guid.NewGuid(), Factory.Create<SerialPipelineStepGroup>(steps));

    [Fact]
    public async Task SerialGroupRunsStepsInOrderAndSucceeds()
    {
        var a = new RecordingStep("a");
        var b = new RecordingStep("b");
        var pipeline = Serial(a, b);

        await pipeline.Execute(new PipelineContext(), CancellationToken.None);

        Assert.Equal(PipelineState.CompletedSuccessfully, pipeline.State);
        Assert.True(pipeline.State.IsSuccessful());
        Assert.Equal(PipelineStepState.Successful, b.State);
    }

    [Fact]
    public async Task FailingNonCriticalStepIsSkippedAndTheRestRuns()
    {
        var last = new RecordingStep("last");
        var pipeline = Serial(new RecordingStep("optional", result: false), last);

        await pipeline.Execute(new PipelineContext(), CancellationToken.None);

        Assert.Equal(PipelineState.CompletedWithSkippedSteps, pipeline.State);
        Assert.True(pipeline.State.IsSuccessful());
        Assert.Equal(PipelineStepState.Successful, last.State);
    }

    [Fact]
    public async Task FailingCriticalStepStopsTheSerialGroupAndFailsThePipeline()
    {
        var last = new RecordingStep("never");
        var pipeline = Serial(new RecordingStep("critical", result: false, critical: true), last);

        await Assert.ThrowsAsync<PipelineFailedException>(() => pipeline.Execute(new PipelineContext(), CancellationToken.None));

        Assert.Equal(PipelineState.Failed, pipeline.State);
        Assert.Equal(PipelineStepState.NotStarted, last.State);
    }

    [Fact]
    public async Task FailingCriticalStepCancelsItsParallelSibling()
    {
        var waiting = new RecordingStep("waiting", waitForCancellation: true);
        var group = Factory.Create<ParallelPipelineStepGroup>(waiting, new RecordingStep("critical", result: false, critical: true));
        var pipeline = new global::Pipeline.Pipeline(Guid.NewGuid(), group);

        await Assert.ThrowsAsync<PipelineFailedException>(() => pipeline.Execute(new PipelineContext(), CancellationToken.None));

        Assert.Equal(PipelineStepState.Canceled, waiting.State);
        Assert.Equal(PipelineState.Failed, pipeline.State);
    }

    [Fact]
    public async Task CallerCancellationCancelsThePipeline()
    {
        using var cts = new CancellationTokenSource();
        var pipeline = Serial(new RecordingStep("waiting", waitForCancellation: true));

        var run = pipeline.Execute(new PipelineContext(), cts.Token);
        cts.Cancel();
        await run;

        Assert.Equal(PipelineState.Canceled, pipeline.State);
        Assert.False(pipeline.State.IsSuccessful());
    }
}
