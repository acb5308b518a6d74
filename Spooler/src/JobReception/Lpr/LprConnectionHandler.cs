/*
 * Handles each accepted LPR connection. It first checks the job reception cache and aborts the
 * connection if that store is unavailable. Otherwise it passes the connection's input and output
 * pipes, a new job GUID and the client IP to an ILprHandler resolved from a fresh DI scope. A
 * false result aborts the connection, and a true result completes both pipes so the connection
 * closes normally.
 */
using Microsoft.AspNetCore.Connections;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Spooler.JobReception.Store;
using TorleTec.Logging.Scope;
using IServiceProvider = System.IServiceProvider;

namespace Spooler.JobReception.Lpr;

public class LprConnectionHandler : ConnectionHandler
{
    private readonly IJobReceptionCache jobReceptionCache;
    private readonly ILogger<LprConnectionHandler> logger;
    private readonly IServiceProvider serviceProvider;

    public LprConnectionHandler(IJobReceptionCache jobReceptionCache, IServiceProvider serviceProvider, ILogger<LprConnectionHandler> logger)
    {
        this.jobReceptionCache = jobReceptionCache;
        this.serviceProvider = serviceProvider;
        this.logger = logger;
    }

    public override async Task OnConnectedAsync(ConnectionContext connection)
    {
        using var _ = new ActivityScope();
        // The connection-closed token is passed so that the availability check stops if the client
        // disconnects first.
        if (!await jobReceptionCache.IsAvailable(connection.ConnectionClosed))
        {
            logger.LogWarning("Terminating LPR connection because job store is not available");
            connection.Abort();
            return;
        }

        var clientIpAddress = (connection.RemoteEndPoint as System.Net.IPEndPoint)?.Address.ToString();
        var jobId = Guid.NewGuid();
        // A per-connection scope gives each job its own scoped handler and services, which are
        // disposed when this method ends.
        using var scope = serviceProvider.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<ILprHandler>().Start(connection.Transport.Input,
            connection.Transport.Output, jobId, clientIpAddress);
        if (result)
        {
            logger.LogInformation("LPR Connection with id {ConnectionId} for print job with GUID {JobGuid} handled successfully", connection.ConnectionId, jobId);
        }
        else
        {
            logger.LogError("LPR Connection {ConnectionId} for print job with GUID {JobGuid} was not handled successfully, terminating connection",
                connection.ConnectionId, jobId);
            connection.Abort();
            return;
        }

        await connection.Transport.Input.CompleteAsync();
        await connection.Transport.Output.CompleteAsync();
    }
}
