/*
 * Owns the single SignalR hub connection to the site server and keeps it connected until Stop is
 * called. Start runs a retry loop: each failed attempt invalidates the current site server,
 * reports the disconnection, waits ConnectionRetryInterval and tries again, while the Closed event
 * restarts the same loop after a drop. Registered SignalR handlers are attached once when the
 * connection is built, and a successful connect reports status and synchronizes offline jobs.
 */
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Spooler.Client.Connections;
using Spooler.Configuration;
using Spooler.Configuration.SiteServerResolution;
using Spooler.JobServiceCommunication.Commands.SignalRHandlers;
using Spooler.Options;

namespace Spooler.JobServiceCommunication.Commands;

internal class SignalRCommandReceivingService :
    ICommandReceivingService,
    ISiteServerConnection
{
    private readonly IClientService clientService;
    private readonly IConfigurationLoadNotifier configurationLoadNotifier;
    private readonly IConnectionFactory connectionFactory;
    private readonly HubConnection jobServiceConnection;
    private readonly IJobSynchronizationHandler jobSynchronizationHandler;
    private readonly ILogger<SignalRCommandReceivingService> logger;
    private readonly MultiUriEndPoint signalREndPoint;
    private readonly IEnumerable<ISignalRHandler> signalRHandlers;
    private readonly IOptions<SiteServerOptions> siteServerOptions;
    private readonly ISiteServerProvider siteServerProvider;

    /// <summary>
    /// Set to false after the first failed attempt so a run of failures logs only one error; reset
    /// to true on the next successful connect.
    /// </summary>
    private bool shouldLogConnectionError = true;
    /// <summary>
    /// Becomes true on any failed attempt so that the next successful connect triggers a
    /// configuration reload.
    /// </summary>
    private bool shouldFetchConfig;
    /// <summary>
    /// Set only by Stop and never cleared, so once stopping begins no later attempt, including one
    /// from the Closed handler, opens the connection again.
    /// </summary>
    private bool stopRequest;

    public SignalRCommandReceivingService(ISiteServerProvider siteServerProvider, IEnumerable<ISignalRHandler> signalRHandlers, 
        IConnectionFactory connectionFactory, MultiUriEndPoint signalREndPoint, IClientService clientService, IJobSynchronizationHandler jobSynchronizationHandler,
        IOptions<SiteServerOptions> siteServerOptions, ILogger<SignalRCommandReceivingService> logger, IConfigurationLoadNotifier configurationLoadNotifier)
    {
        this.siteServerProvider = siteServerProvider;
        this.configurationLoadNotifier = configurationLoadNotifier;
        this.signalRHandlers = signalRHandlers;
        this.connectionFactory = connectionFactory;
        this.signalREndPoint = signalREndPoint;
        this.clientService = clientService;
        this.jobSynchronizationHandler = jobSynchronizationHandler;
        this.siteServerOptions = siteServerOptions;
        this.logger = logger;
        jobServiceConnection = CreateJobServiceConnection();
    }

    public bool IsConnected => jobServiceConnection.State == HubConnectionState.Connected;

    public async Task Start(CancellationToken cancellationToken)
    {
        await StartCurrentConnection(cancellationToken);
    }
    
    public async Task Stop(CancellationToken cancellationToken)
    {
        logger.LogInformation("Stopping current connection to {@SiteServer}", await siteServerProvider.Retrieve());
        // Set before stopping so that the Closed event raised by StopAsync skips the retry delay
        // and the restart returns at once.
        stopRequest = true;
        await StopCurrentConnection(cancellationToken);
    }

    /// <summary>
    /// Only stops the connection; the Closed handler then invalidates the site server, waits the
    /// retry interval and starts again. Does nothing when not connected.
    /// </summary>
    public async Task Reconnect(CancellationToken cancellationToken)
    {
        if (IsConnected)
        {
            await StopCurrentConnection(cancellationToken);
        }
    }

    private HubConnection CreateJobServiceConnection()
    {
        var hubConnection = new HubConnectionBuilder()
            .WithConnectionFactoryAndEndpoint(connectionFactory, signalREndPoint)
            .Build();

        // Handlers and timeouts are set once here, so they stay in place across every restart of
        // this same HubConnection instance.
        hubConnection.Closed += OnSiteServerConnectionClosed;
        hubConnection.ServerTimeout = siteServerOptions.Value.ServerConnectionTimeout;
        hubConnection.KeepAliveInterval = siteServerOptions.Value.KeepAliveInterval;
        
        foreach (var signalRHandler in signalRHandlers)
        {
            signalRHandler.RegisterHandler(hubConnection);
        }

        return hubConnection;
    }

    private async Task OnSiteServerConnectionClosed(Exception? exception)
    {
        logger.LogError(exception, "Connection to site server {@SiteServer} has been closed", await siteServerProvider.Retrieve());
        await siteServerProvider.InvalidateCurrent();
        // The delay is skipped on a requested stop because StartCurrentConnection will return
        // immediately anyway.
        if (!stopRequest)
        {
            await Task.Delay(siteServerOptions.Value.ConnectionRetryInterval);
        }

        await clientService.SendServerConnectionStatusChanged(false);
        // CancellationToken.None here means a restart after a drop is not tied to the token passed
        // to Start.
        await StartCurrentConnection(CancellationToken.None);
    }
    
    private async Task StartCurrentConnection(CancellationToken cancellationToken)
    {
        if (stopRequest)
        {
            logger.LogDebug("Service stop was request. Will not try to connect to site server");
            return;
        }

        try
        {
            logger.LogTrace("Connecting to site server {@SiteServer}", await siteServerProvider.Retrieve());
            await jobServiceConnection.StartAsync(cancellationToken);
            shouldLogConnectionError = true;
            logger.LogInformation("Connected to site server {@SiteServer}", await siteServerProvider.Retrieve());
            if (shouldFetchConfig)
            {
                logger.LogInformation("Connected to the site server after some time. Ensure that configuration is up to date.");
                configurationLoadNotifier.Notify();
                shouldFetchConfig = false;
            }

            // These run only after StartAsync succeeded; if either throws, the catch below finds
            // the connection open and stops it instead of retrying directly.
            await clientService.SendServerConnectionStatusChanged(true);
            await jobSynchronizationHandler.SynchronizeOfflineJobs(cancellationToken);
        }
        catch (Exception e)
        {
            shouldFetchConfig = true;
            if (shouldLogConnectionError)
            {
                logger.LogError(e, "Could not connect to site server {@SiteServer}, reason: {@Reason}. Will keep retrying in interval {@ConnectionRetryInterval}",
                    await siteServerProvider.Retrieve(),
                    e.Message, 
                    siteServerOptions.Value.ConnectionRetryInterval);
            }

            shouldLogConnectionError = false;
            // Stopping raises Closed, whose handler performs the retry, so returning here avoids a
            // second, parallel retry chain.
            if (IsConnected)
            {
                await StopCurrentConnection(cancellationToken);
                return;
            }

            await clientService.SendServerConnectionStatusChanged(false);
            await siteServerProvider.InvalidateCurrent();
            // Retries by recursion; cancelling the token makes this delay throw, which ends the
            // chain and propagates out of Start.
            await Task.Delay(siteServerOptions.Value.ConnectionRetryInterval, cancellationToken);
            await StartCurrentConnection(cancellationToken);
        }
    }

    private async Task StopCurrentConnection(CancellationToken cancellationToken)
    {
        await jobServiceConnection.StopAsync(cancellationToken);
    }
}
