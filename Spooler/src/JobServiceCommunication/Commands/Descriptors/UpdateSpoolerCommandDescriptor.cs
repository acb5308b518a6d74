/*
 * Describes the UpdateSpooler command by binding its per-command options to the SignalR method
 * name it uses.
 */
using Microsoft.Extensions.Options;
using WelsaRio.Api.JobService.Models;
using Spooler.Options;

namespace Spooler.JobServiceCommunication.Commands.Descriptors;

internal class UpdateSpoolerCommandDescriptor : CommandDescriptor<UpdateSpoolerCommand>
{
    public UpdateSpoolerCommandDescriptor(IOptionsMonitor<CommandOptions<UpdateSpoolerCommand>> commandOptions)
        : base(commandOptions)
    {
    }

    public override string SignalRMethodName => "UpdateSpooler";
}
