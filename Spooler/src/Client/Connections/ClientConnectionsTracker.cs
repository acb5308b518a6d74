/*
 * Tracks which SignalR connection each client is on, using two concurrent maps that point in
 * opposite directions and compare keys without regard to case. AddClient keeps one connection per
 * client by dropping the client's previous pairing. RemoveClient clears only the
 * connection-to-client map, so that map decides whether a client counts as connected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Spooler.Client.Connections;

internal class ClientConnectionsTracker : IClientConnectionsTracker
{
    private readonly ConcurrentDictionary<string, string> clientToConnectionId = new ConcurrentDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
    private readonly ConcurrentDictionary<string, string> connectionIdToClient = new ConcurrentDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

    public int ConnectedClientsCount => connectionIdToClient.Count;

    public bool IsClientConnected(string clientId)
    {
        if (string.IsNullOrEmpty(clientId))
        {
            throw new ArgumentNullException(nameof(clientId), "Client ID cannot be null or empty");
        }

        // Both maps must agree: after RemoveClient the client-to-connection entry is still there,
        // and the missing reverse entry is what makes this return false.
        return clientToConnectionId.TryGetValue(clientId, out string? connectionId) && connectionIdToClient.ContainsKey(connectionId);
    }

    public string? GetClientId(string connectionId)
    {
        if (string.IsNullOrEmpty(connectionId))
        {
            throw new ArgumentException("Connection ID cannot be null or empty.", nameof(connectionId));
        }

        if (connectionIdToClient.TryGetValue(connectionId, out string? clientId))
        {
            return clientId;
        }

        return null;
    }

    public string? GetConnectionId(string clientId)
    {
        if (string.IsNullOrEmpty(clientId))
        {
            throw new ArgumentNullException(nameof(clientId), "Client ID cannot be null or empty");
        }

        // Because RemoveClient leaves this map untouched, this can return the ID of a connection
        // that has already been removed.
        if (clientToConnectionId.TryGetValue(clientId, out string? connectionId))
        {
            return connectionId;
        }

        return null;
    }

    public void AddClient(string connectionId, string clientId)
    {
        if (string.IsNullOrEmpty(connectionId))
        {
            throw new ArgumentException("Connection ID cannot be null or empty.", nameof(connectionId));
        }

        if (string.IsNullOrEmpty(clientId))
        {
            throw new ArgumentNullException(nameof(clientId), "Client ID cannot be null or empty");
        }

        // Example: after AddClient("c1", "alice"), calling AddClient("c2", "ALICE") removes
        // alice→c1 and c1→alice, then stores ALICE→c2 and c2→ALICE, since client IDs compare
        // without case.
        if (clientToConnectionId.TryRemove(clientId, out string? oldConnectionId))
        {
            connectionIdToClient.TryRemove(oldConnectionId, out _);
        }

        clientToConnectionId.TryAdd(clientId, connectionId);
        connectionIdToClient.TryAdd(connectionId, clientId);
    }

    public void RemoveClient(string connectionId)
    {
        if (string.IsNullOrEmpty(connectionId))
        {
            throw new ArgumentException("Connection ID cannot be null or empty.", nameof(connectionId));
        }

        connectionIdToClient.TryRemove(connectionId, out _);
    }

    public ICollection<string> GetAllConnectedClientIds()
    {
        return connectionIdToClient.Values;
    }
}
