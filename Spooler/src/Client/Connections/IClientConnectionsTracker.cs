/*
 * Tracks connected clients, mapping client ids to connection ids and back, and counts and lists
 * the connected clients. RemoveClient takes a connection id, not a client id.
 */
using System.Collections.Generic;

namespace Spooler.Client.Connections
{
    public interface IClientConnectionsTracker
    {
        int ConnectedClientsCount { get; }

        bool IsClientConnected(string clientId);
        string? GetClientId(string connectionId);
        string? GetConnectionId(string clientId);
        void AddClient(string connectionId, string clientId);
        void RemoveClient(string connectionId);
        ICollection<string> GetAllConnectedClientIds();
    }
}
