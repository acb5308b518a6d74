/*
 * No-op command sender: it sends nothing, reports every single-client send as delivered and
 * completes broadcasts immediately.
 */
using System.Threading.Tasks;
using WelsaRio.Api.Spooler.Models;

namespace Spooler.Client.Connections.FakeServices;

internal class ServerSpoolingClientCommandService : IClientCommandService
{
    public Task<bool> SendCommandToClient(string clientId, Command command)
    {
        return Task.FromResult(true);
    }

    public Task SendCommandToAllClients(Command command)
    {
        return Task.CompletedTask;
    }
}
