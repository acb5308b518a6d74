/*
 * Descriptor for NotifyUserCommand with the method name "NotifyUser"; its timeout is read from
 * CommandOptions<NotifyUserCommand> through the base class.
 */
using Microsoft.Extensions.Options;
using WelsaRio.Api.JobService.Models;
using Spooler.JobServiceCommunication.Commands.Handlers;
using Spooler.Options;

namespace Spooler.JobServiceCommunication.Commands.Descriptors;

internal class NotifyUserCommandDescriptor : CommandDescriptor<NotifyUserCommand>
{
    public NotifyUserCommandDescriptor(IOptionsMonitor<CommandOptions<NotifyUserCommand>> commandOptions) : base(commandOptions)
    {
    }

  public override string SignalRMethodName => "NotifyUser";
}
