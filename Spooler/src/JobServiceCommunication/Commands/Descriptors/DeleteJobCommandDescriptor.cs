/*
 * Descriptor for DeleteJobCommand that exposes the fixed method name "DeleteJobs"; the timeout and
 * handler resolution come unchanged from CommandDescriptor.
 */
using Spooler.JobServiceCommunication.Commands.Handlers;
using Microsoft.Extensions.Options;
using Spooler.Options;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.Commands.Descriptors;

internal class DeleteJobCommandDescriptor : CommandDescriptor<DeleteJobCommand>
{
    public DeleteJobCommandDescriptor(IOptionsMonitor<CommandOptions<DeleteJobCommand>> commandOptions) : base(commandOptions)
    {
    }

    public override string SignalRMethodName => "DeleteJobs";
}
