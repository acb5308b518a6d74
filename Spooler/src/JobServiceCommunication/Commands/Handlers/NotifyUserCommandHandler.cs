/*
 * Forwards a notify-user command by passing its username and message to SendPrintJobNotification
 * and returning that call's task unchanged, so success depends entirely on the client service.
 */
using System.Threading;
using System.Threading.Tasks;
using Spooler.Client.Connections;
using Microsoft.Extensions.Logging;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.Commands.Handlers;
    
internal class NotifyUserCommandHandler : ICommandHandler<NotifyUserCommand>
{
    private readonly IClientService clientService;
    private readonly ILogger<NotifyUserCommandHandler> logger;

    public NotifyUserCommandHandler(ILogger<NotifyUserCommandHandler> logger, IClientService clientService)
    {
        this.logger = logger;
        this.clientService = clientService;
    }

    public Task<bool> Handle(NotifyUserCommand notifyUserCommand, CancellationToken cancellationToken)
    {
        // Logs the whole command object through the structured-logging placeholder.
        logger.LogInformation("Received notify user command {NotifyUserCommand}.", notifyUserCommand);
        return clientService.SendPrintJobNotification(
            notifyUserCommand.Username,
            notifyUserCommand.NotificationMessage
        );
    }
}
