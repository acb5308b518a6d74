/*
 * Shared base for command descriptors: subclasses supply only the method name, while the handling
 * timeout and the handler lookup come from here.
 */
using System;
using Spooler.JobServiceCommunication.Commands.Handlers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Spooler.Options;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.Commands.Descriptors;

public abstract class CommandDescriptor<T> : ICommandDescriptor<T> where T : Command
{
    private readonly IOptionsMonitor<CommandOptions<T>> commandOptions;

    public abstract string SignalRMethodName { get; }

    protected CommandDescriptor(IOptionsMonitor<CommandOptions<T>> commandOptions)
    {
        this.commandOptions = commandOptions;
    }

    /// <summary>
    /// Read from CurrentValue on every access, so a reloaded timeout applies without rebuilding the
    /// descriptor.
    /// </summary>
    public TimeSpan HandlingTimeout => commandOptions.CurrentValue.Timeout;

    public ICommandHandler<T> CreateHandler(IServiceScope scope)
    {
        // Resolves the handler from the caller's scope, and throws if no handler for T is
        // registered.
        return scope.ServiceProvider.GetRequiredService<ICommandHandler<T>>();
    }
}
