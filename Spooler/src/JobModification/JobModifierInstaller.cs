/*
 * Registers the job modification services with dependency injection.
 */
using Microsoft.Extensions.DependencyInjection;
using Spooler.JobModification.HeaderModification;
using Spooler.JobModification.XcptModification;

namespace Spooler.JobModification;

public static class JobModifierInstaller
{
    public static void InstallModifier(this IServiceCollection serviceCollection)
    {
        // The factory, stream modifier and decider are singletons shared by all jobs.
        serviceCollection.AddSingleton<IJobModifierFactory, JobModifierFactory>();        
        serviceCollection.AddSingleton<IJobStreamModifier, JobStreamModifier>();
        serviceCollection.AddSingleton<IJobModificationDecider, JobModificationDecider>();

        // The modifiers are transient, so each call to JobModifierFactory.Create gets fresh
        // instances with their own per-job state. Disposable instances are disposed along with the
        // scope that created them.
        serviceCollection.AddTransient<JobModifier>();
        serviceCollection.AddTransient<PclXpsJobModifier>();
        serviceCollection.AddTransient<JobModifier3D>();
        serviceCollection.AddTransient<IXcptModifier, XcptModifier>();
        serviceCollection.AddTransient<IHeaderModifier, HeaderModifier>();
        serviceCollection.AddTransient<IXcptModifier, XcptModifier>();
        serviceCollection.AddSingleton<IHeaderModificationFactory, HeaderModificationFactory>();
    }
}
