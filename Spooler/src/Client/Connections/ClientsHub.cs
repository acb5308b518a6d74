/*
 * Accepts client connections on a SignalR hub and keeps a tracker of which connection belongs to
 * which client ID. A connection must pass a clientID query parameter and may not reuse an ID that
 * is already connected; otherwise it is aborted. When the event engine is enabled, a connect
 * fetches the user's token from the client and its print queues and emits a connected event. A
 * disconnect emits a disconnected event with the deployed queues before the tracker entry is
 * removed, and event failures are only logged.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Spooler.Client.Authentication;
using Spooler.Events;
using Spooler.Options;
using Spooler.Queues.Management;
using Spooler.Queues.State;

namespace Spooler.Client.Connections;

internal class ClientsHub : Hub<IClient>
{
    internal const string ClientConnectedToSpooler = "ClientConnectedToSpooler";
    internal const string ClientDisconnectedFromSpooler = "ClientDisconnectedFromSpooler";
    /// <summary>
    /// Query-string key for the client ID; only its first value is used.
    /// </summary>
    private const string ClientIdParameterName = "clientID";

    private readonly IAuthenticationTokenProvider authenticationTokenProvider;
    private readonly IClientConnectionsTracker clientConnectionsTracker;
    private readonly IEventEngine eventEngine;
    private readonly ILogger<ClientsHub> logger;
    private readonly IOptions<SpoolerOptions> options;
    private readonly IQueueManager queueManager;
    private readonly IQueueStateService queueStateService;

    public ClientsHub(
        IClientConnectionsTracker clientConnectionsTracker,
        IEventEngine eventEngine,
        IQueueStateService queueStateService,
        IAuthenticationTokenProvider authenticationTokenProvider,
        IQueueManager queueManager,
        IOptions<SpoolerOptions> options,
        ILogger<ClientsHub> logger)
    {
        this.clientConnectionsTracker = clientConnectionsTracker;
        this.eventEngine = eventEngine;
        this.queueStateService = queueStateService;
        this.authenticationTokenProvider = authenticationTokenProvider;
        this.queueManager = queueManager;
        this.options = options;
        this.logger = logger;
    }

    public override async Task OnConnectedAsync()
    {
        var httpContext = Context.GetHttpContext();
        var remoteAddress = httpContext.Connection.RemoteIpAddress.ToString();

        if (!httpContext.Request.Query.TryGetValue(ClientIdParameterName, out var parameterValues))
        {
            logger.LogWarning("Received connection from address {Address} without query parameter containing client ID.", remoteAddress);

            Context.Abort();
            return;
        }

        // StringValues may hold several values for the key; the first one becomes the client ID.
        var clientId = parameterValues.First();

        // A second connection with an ID already in the tracker is refused, and the existing
        // connection stays in place.
        if (clientConnectionsTracker.IsClientConnected(clientId))
        {
            logger.LogWarning("Client with ID {ClientId} is already connected, terminating connection.", clientId);
            Context.Abort();
            return;
        }

        logger.LogInformation(
            "Client connected with ID {ClientId} and connection ID {ConnectionId} from address {Address}.",
            clientId,
            Context.ConnectionId,
            remoteAddress);

        // Registered before the event work, so this ID already counts as connected while the token
        // request runs.
        clientConnectionsTracker.AddClient(Context.ConnectionId, clientId);

        if (options.Value.EventEngineEnabled)
        {
            // Awaited inside OnConnectedAsync, so the connect handler finishes only after the
            // token round trip or its failure; the request-aborted token is passed to the token
            // and queue calls.
            await EmitClientConnectedEvent(clientId, httpContext.RequestAborted);
        }
    }

    /// <summary>
    /// Needs a user token from the client before the queues can be queried. Any failure, including
    /// a null user, is caught and logged, so the connection stays open.
    /// </summary>
    private async Task EmitClientConnectedEvent(string clientId, CancellationToken cancellationToken)
    {
        try
        {
            var user = await authenticationTokenProvider.RetrieveTokenFromClient(clientId, false, cancellationToken);
            var printQueues = await queueStateService.GetQueues(user.Username, user.AccessToken, cancellationToken);

            // ExpandoObject gives handlers a loosely typed payload with ClientId, QueueManager and
            // PrintQueues members.
            dynamic payload = new ExpandoObject();
            payload.ClientId = clientId;
            payload.QueueManager = queueManager;
            payload.PrintQueues = printQueues;

            eventEngine.EmitEvent<object>(ClientConnectedToSpooler, ref payload);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Event could not be emitted");
        }
    }


    public override async Task OnDisconnectedAsync(Exception exception)
    {
        // Connections aborted in OnConnectedAsync were never added to the tracker, so an empty
        // client ID ends the method without an event.
        var clientId = clientConnectionsTracker.GetClientId(Context.ConnectionId);

        if (string.IsNullOrEmpty(clientId))
        {
            return;
        }

        logger.LogInformation(
            "Client disconnected with ID {ClientId} and connection ID {ConnectionId} from address {Address}.",
            clientId,
            Context.ConnectionId,
            Context.GetHttpContext()?.Connection?.RemoteIpAddress.ToString());

        if (options.Value.EventEngineEnabled)
        {
            // CancellationToken.None because the connection is already closing and its request
            // token may already be cancelled.
            await EmitClientDisconnectedEvent(clientId, CancellationToken.None);
        }

        // Removed last, so the client still counts as connected while the disconnected event is
        // emitted.
        clientConnectionsTracker.RemoveClient(Context.ConnectionId);
    }


    /// <summary>
    /// No token is requested here; the queues come from the queue manager by client ID.
    /// </summary>
    private async Task EmitClientDisconnectedEvent(string clientId, CancellationToken cancellationToken)
    {
        try
        {
            dynamic payload = new ExpandoObject();
            payload.ClientId = clientId;
            payload.QueueManager = queueManager;
            payload.PrintQueues = await queueManager.GetDeployedPrintQueues(clientId, cancellationToken);

            eventEngine.EmitEvent<object>(ClientDisconnectedFromSpooler, ref payload);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Event could not be emitted");
        }
    }
}
