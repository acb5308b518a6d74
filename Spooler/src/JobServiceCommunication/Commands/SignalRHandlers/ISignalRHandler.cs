/*
 * Declares a hook that registers handlers on a SignalR HubConnection.
 */
using Microsoft.AspNetCore.SignalR.Client;

namespace Spooler.JobServiceCommunication.Commands.SignalRHandlers
{
    public interface ISignalRHandler
    {
        void RegisterHandler(HubConnection hubConnection);
    }
}
