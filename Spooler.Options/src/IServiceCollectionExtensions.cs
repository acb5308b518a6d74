/*
 * Registers an options type bound to a configuration section and validated when the host starts,
 * together with a singleton IOptionsModifiedMonitor for it. The second overload also applies a
 * post-configure action.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Spooler.Options;

public static class IServiceCollectionExtensions
{
    public static void ConfigureOptionsUpdatedMonitor<T>(
        this IServiceCollection services,
        IConfigurationSection section)
        where T : class, new()
    {
        services.AddOptions<T>()
            .Bind(section)
            .ValidateOnStart();

        services.AddSingleton<IOptionsModifiedMonitor<T>, OptionsModifiedMonitor<T>>();
    }

    public static void ConfigureOptionsUpdatedMonitor<T>(
        this IServiceCollection services,
        IConfigurationSection section,
        Action<T> postConfigure)
        where T : class, new()
    {
        // PostConfigure actions run after all Configure and Bind steps whatever the chain order,
        // so postConfigure sees the bound values.
        services.AddOptions<T>()
            .PostConfigure(postConfigure)
            .Bind(section)
            .ValidateOnStart();

        services.AddSingleton<IOptionsModifiedMonitor<T>, OptionsModifiedMonitor<T>>();
    }
}
