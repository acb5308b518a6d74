/*
 * Reads the section named after the type, for example HttpServerOptions, and falls back to an
 * instance from the parameterless constructor when the section is missing.
 */
using System;
using Microsoft.Extensions.Configuration;

namespace Spooler.Options;

public static class IConfigurationExtensions
{
    public static TResult GetOrDefault<TResult>(this IConfiguration configuration)
    {
        var result = configuration.GetSection(typeof(TResult).Name).Get<TResult>();

        return result ?? Activator.CreateInstance<TResult>();
    }
}
