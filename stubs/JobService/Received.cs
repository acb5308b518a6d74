// STAND-IN: part of the cloud job service, which this repository does not hold (see Program.cs): what it has received, kept in memory.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using WelsaRio.Api.JobService.Models;

namespace JobService.StandIn;

/// <summary>
/// A spooler connected to the hub, as its X-Spooler-* headers describe it.
/// </summary>
public record ConnectedSpooler(Guid Id, string ConnectionId, string Mode, string Name, string Architecture, string Version, DateTime ConnectedOn);

/// <summary>
/// What the stand-in has received, in memory only.
/// </summary>
public class Received
{
    public ConcurrentDictionary<Guid, ConnectedSpooler> Spoolers { get; } = new();

    public ConcurrentDictionary<Guid, JsonNode> Tickets { get; } = new();

    public ConcurrentDictionary<Guid, (string ContentType, byte[] Data)> Previews { get; } = new();

    /// <summary>Print-session updates per print session, in the order they came.</summary>
    public ConcurrentDictionary<string, List<JsonNode>> PrintSessions { get; } = new();

    /// <summary>Status reports per spooler, in the order they came.</summary>
    public ConcurrentDictionary<string, List<JsonNode>> Statuses { get; } = new();

    public ConcurrentDictionary<(string User, string Queue), DateTime> DeployedQueues { get; } = new();

    /// <summary>Devices that print commands were sent to, per user and device id.</summary>
    public ConcurrentDictionary<string, ConcurrentDictionary<long, RecentDevice>> RecentDevices { get; } = new();

    public void Add(ConcurrentDictionary<string, List<JsonNode>> entries, string key, JsonNode value)
    {
        var list = entries.GetOrAdd(key, _ => new List<JsonNode>());
        lock (list)
        {
            list.Add(value);
        }
    }
}
