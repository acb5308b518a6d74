/*
 * Registers one descriptor for each command type as a singleton, so every resolution of
 * ICommandDescriptor<T> returns the same instance. A singleton still sees updated timeouts because
 * each descriptor reads its options monitor on every access.
 */
using Microsoft.Extensions.DependencyInjection;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.Commands.Descriptors;

public static class DescriptorsInstaller
{
    public static IServiceCollection InstallDescriptors(this IServiceCollection serviceCollection)
    {
        // Handlers are not registered here, but CreateHandler needs them in the provider.
        return serviceCollection.AddSingleton<ICommandDescriptor<PrintJobCommand>, PrintJobCommandDescriptor>()
                                .AddSingleton<ICommandDescriptor<DeleteJobCommand>, DeleteJobCommandDescriptor>()
                                .AddSingleton<ICommandDescriptor<GeneratePreviewCommand>, GeneratePreviewCommandDescriptor>()
                                .AddSingleton<ICommandDescriptor<UpdateSpoolerCommand>, UpdateSpoolerCommandDescriptor>()
                                .AddSingleton<ICommandDescriptor<UpdateConfigurationCommand>, UpdateConfigurationCommandDescriptor>()
                                .AddSingleton<ICommandDescriptor<NotifyUserCommand>, NotifyUserCommandDescriptor>();
    }
}
