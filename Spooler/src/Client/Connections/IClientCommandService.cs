/*
 * Sends a command to one client by id, returning a bool, or sends it to all clients.
 */
using WelsaRio.Api.Spooler.Models;

namespace Spooler.Client.Connections
{
    public interface IClientCommandService
    {
        Task<bool> SendCommandToClient(string clientId, Command command);
        Task SendCommandToAllClients(Command command);
    }
}
