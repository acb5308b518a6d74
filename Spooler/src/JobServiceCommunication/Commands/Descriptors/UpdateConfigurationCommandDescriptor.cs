/*
 * Describes the UpdateConfiguration command by binding its per-command options to the SignalR
 * method name it is exchanged under.
 */
using Microsoft.Extensions.Options;
using WelsaRio.Api.JobService.Models;
using Spooler.Options;

namespace Spooler.JobServiceCommunication.Commands.Descriptors;

internal class UpdateConfigurationCommandDescriptor : CommandDescriptor<UpdateConfigurationCommand>
{
    public UpdateConfigurationCommandDescriptor(IOptionsMonitor<CommandOptions<UpdateConfigurationCommand>> commandOptions)
        : base(commandOptions)
    {
    }

    public override string SignalRMethodName => "UpdateConfiguration";
}
