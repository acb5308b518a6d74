/*
 * Registers the receiving pipeline in the container. This covers its steps and step groups, the
 * step and pipeline factories, the server spooler client, the header analyzer and the reception
 * queue. It also adds a configurable number of hosted pipeline executors.
 */
using Microsoft.Extensions.DependencyInjection;
using Pipeline;
using Pipeline.Groups;
using Spooler.JobReception.ReceivingPipelineQueue;
using Spooler.Options;
using Spooler.ReceivingPipeline.Internal;
using Spooler.ReceivingPipeline.Internal.ServerSpooler;
using Spooler.ReceivingPipeline.Steps;

namespace Spooler.ReceivingPipeline.Installers;

public static class PipelineInstaller
{
    /// <summary>
    /// Installs the receiving Pipeline components and all its steps
    /// </summary>
    public static void InstallPipeline(this IServiceCollection services, JobReceivingOptions jobReceivingOptions)
    {
        services.InstallSteps();
        services.AddSingleton<IPipelineFactory, ReceivingPipelineFactory>();
        services.InstallServerSpoolerClient();
        services.AddSingleton<IJobHeaderAnalyzer, JobHeaderAnalyzer>();
        services.AddSingleton<IJobReceptionQueue, JobReceptionQueue>();
        // Each pass adds one more IHostedService descriptor, and the container builds a separate
        // instance per descriptor. A concurrency of 3 therefore gives three executors started by
        // the host, and 0 or less gives none.
        for (var k = 0; k < jobReceivingOptions.JobProcessingConcurrency; k++)
        {
            services.AddSingleton<Microsoft.Extensions.Hosting.IHostedService, JobReceptionPipelineExecutor>();
        }
    }

    /// <summary>
    /// Steps and step groups are transient, so every resolution yields a fresh object; only the
    /// step factory here is a singleton.
    /// </summary>
    private static void InstallSteps(this IServiceCollection services)
    {
        // Register Pipeline Steps
        services.AddTransient<SaveJobInfoStep>();
        services.AddTransient<ClearJobReceivingCacheStep>();
        services.AddTransient<SaveJobDataStep>();
        services.AddTransient<SendJobTicketStep>();
        services.AddTransient<RenderJobPreviewStep>();
        services.AddTransient<GetAccessTokenStep>();
        services.AddTransient<SendJobDataStep>();
        services.AddTransient<SendJobInfoStep>();
        services.AddTransient<SaveEmergencyJobInfoStep>();
        services.AddTransient<JobAnalysisStep>();
        services.AddTransient<Job3DAnalysisStep>();
        services.AddTransient<JobHeaderAnalysisStep>();
        services.AddTransient<NotifyUserAboutEmergencyPrintStep>();

        // Register StepGroups
        services.AddTransient<SerialPipelineStepGroup>();
        services.AddTransient<ParallelPipelineStepGroup>();

        // Pipeline step factory
        services.AddSingleton<IPipelineStepFactory, PipelineStepFactory>();
    }
}
