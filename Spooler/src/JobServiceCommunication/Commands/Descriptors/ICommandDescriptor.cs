/*
 * Describes one command type: the SignalR method name it arrives under, a time limit for handling
 * it, and a factory that builds its handler from a dependency injection scope.
 */
using System;
using WelsaRio.Api.JobService.Models;
using Spooler.JobServiceCommunication.Commands.Handlers;

namespace Spooler.JobServiceCommunication.Commands.Descriptors
{
    public interface ICommandDescriptor<in T> where T : Command
    {
        public string SignalRMethodName { get; }
        
        public TimeSpan HandlingTimeout { get; }

        public ICommandHandler<T> CreateHandler(Microsoft.Extensions.DependencyInjection.IServiceScope scope);
    }
}
