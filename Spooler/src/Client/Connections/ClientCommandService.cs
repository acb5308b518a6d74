/*
 * Delivers commands to connected clients over the SignalR clients hub. One public method sends to
 * every connection. The other sends to a single client, using the connections tracker to find that
 * client's current connection. Both end in one private overload that stamps a correlation ID and
 * picks the hub method from the command's runtime type.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using WelsaRio.Api.Spooler.Models;
using System.Diagnostics;

namespace Spooler.Client.Connections;

internal class ClientCommandService : IClientCommandService
{
    private readonly IClientConnectionsTracker clientConnectionsTracker;
    private readonly IHubContext<ClientsHub, IClient> clientsHubContext;
    private readonly ILogger<ClientCommandService> logger;

    public ClientCommandService(IHubContext<ClientsHub, IClient> clientsHubContext, IClientConnectionsTracker clientConnectionsTracker, ILogger<ClientCommandService> logger)
    {
        this.clientsHubContext = clientsHubContext;
        this.clientConnectionsTracker = clientConnectionsTracker;
        this.logger = logger;
    }

    public Task SendCommandToAllClients(Command command)
    {
        return SendCommandToClient(command, clientsHubContext.Clients.All);
    }

    public async Task<bool> SendCommandToClient(string clientId, Command command)
    {
        // An empty ID is rejected with ArgumentNullException as well, not only a null one.
        if (string.IsNullOrEmpty(clientId))
        {
            throw new ArgumentNullException(nameof(clientId), "Client username cannot be null or empty");
        }

        if (command == null)
        {
            throw new ArgumentNullException(nameof(command), "Command cannot be null");
        }

        // An unknown or disconnected client is not treated as an error: it is logged and reported
        // as false.
        if (!clientConnectionsTracker.IsClientConnected(clientId))
        {
            logger.LogWarning("Command {@Command} could not be sent to client with ID {ClientId} because it is not connected.", command, clientId);
            return false;
        }

        IClient? client = clientsHubContext.Clients.Client(clientConnectionsTracker.GetConnectionId(clientId));
        if(client == null)
        {
            return false;
        }
        await SendCommandToClient(command, client);

        return true;
    }

    private static Task SendCommandToClient(Command command, IClient client)
    {
        // A correlation ID already set on the command is kept; otherwise the ambient Trace
        // activity ID is used and written back onto the command object.
        command.CorrelationId = command.CorrelationId ?? Trace.CorrelationManager.ActivityId;

        // The first arm whose type matches wins, and any other command type throws
        // ArgumentOutOfRangeException. On the broadcast path that exception is thrown directly
        // from the call rather than through a returned task.
        return command switch
        {
            SendAccessTokenCommand sendAccessTokenCommand => client.SendAccessToken(sendAccessTokenCommand),
            SendCachedAccessTokenCommand sendCachedAccessTokenCommand => client.SendCachedAccessToken(sendCachedAccessTokenCommand),
            ShowNotificationCommand showNotificationCommand => client.SendPrintJobNotification(showNotificationCommand),
            ConnectionStatusChangedCommand connectionStatusChangedCommand => client.SendServerConnectionStatusChanged(connectionStatusChangedCommand),
            ShowUndeliveredJobNotificationCommand showUndeliveredJobNotificationCommand => client.SendUndeliveredJobNotification(showUndeliveredJobNotificationCommand),
            ShowEmergencyPrintCommand showEmergencyPrintCommand => client.ShowEmergencyPrint(showEmergencyPrintCommand),

            _ => throw new ArgumentOutOfRangeException(nameof(command), command, "Unrecognized command for spooler.")
        };
    }
}
