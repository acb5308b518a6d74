// STAND-IN: part of the cloud job service, which this repository does not hold (see Program.cs): its SignalR hub /spoolershub.
using Microsoft.AspNetCore.SignalR;

namespace JobService.StandIn;

/// <summary>
/// The hub the spoolers connect to. It offers them no methods: it only remembers each connection by
/// the spooler's id, so that commands can be sent to it.
/// </summary>
public class SpoolersHub : Hub
{
    private readonly Received received;
    private readonly ILogger<SpoolersHub> logger;

    public SpoolersHub(Received received, ILogger<SpoolersHub> logger)
    {
        this.received = received;
        this.logger = logger;
    }

    public override Task OnConnectedAsync()
    {
        var headers = Context.GetHttpContext()!.Request.Headers;
        if (!Guid.TryParse(headers["X-Spooler-ID"], out var spoolerId))
        {
            logger.LogWarning("Connection {ConnectionId} has no X-Spooler-ID and is closed", Context.ConnectionId);
            Context.Abort();
            return Task.CompletedTask;
        }

        var spooler = new ConnectedSpooler(spoolerId, Context.ConnectionId, headers["X-Spooler-Mode"], headers["X-Spooler-Name"],
            headers["X-Spooler-Architecture"], headers["X-Spooler-Version"], DateTime.UtcNow);
        received.Spoolers[spoolerId] = spooler;
        logger.LogInformation("Spooler connected {@Spooler}", spooler);
        return Task.CompletedTask;
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        foreach (var spooler in received.Spoolers.Values.Where(spooler => spooler.ConnectionId == Context.ConnectionId))
        {
            received.Spoolers.TryRemove(new KeyValuePair<Guid, ConnectedSpooler>(spooler.Id, spooler));
            logger.LogInformation("Spooler {SpoolerId} disconnected", spooler.Id);
        }

        return Task.CompletedTask;
    }
}
