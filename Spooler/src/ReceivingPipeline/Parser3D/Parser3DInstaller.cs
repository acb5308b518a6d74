/*
 * Registers Parser3D as the IParser3D implementation with transient lifetime, so each resolution
 * gets a new parser.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Spooler.ReceivingPipeline.Parser3D;

public static class Parser3DInstaller
{
    public static void InstallParser3D(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddTransient<IParser3D, Parser3D>();
    }
}
