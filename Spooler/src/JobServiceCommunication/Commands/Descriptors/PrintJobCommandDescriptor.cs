/*
 * Descriptor for PrintJobCommand with the method name "PrintJobs"; the timeout comes from
 * CommandOptions<PrintJobCommand> and the handler from the caller's scope.
 */
using Spooler.JobServiceCommunication.Commands.Handlers;
using Microsoft.Extensions.Options;
using Spooler.Options;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.Commands.Descriptors;

internal class PrintJobCommandDescriptor : CommandDescriptor<PrintJobCommand>
{
    public PrintJobCommandDescriptor(IOptionsMonitor<CommandOptions<PrintJobCommand>> commandOptions) : base(commandOptions)
    {
    }

    public override string SignalRMethodName => "PrintJobs";
}
