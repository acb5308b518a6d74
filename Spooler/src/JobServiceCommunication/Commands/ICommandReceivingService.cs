/*
 * Declares the lifecycle of a command receiving connection: asynchronous Start, Stop and
 * Reconnect, plus a synchronous IsConnected flag.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.JobServiceCommunication.Commands
{
    public interface ICommandReceivingService
    {
        bool IsConnected { get; }

        Task Start(CancellationToken cancellationToken);

        Task Stop(CancellationToken cancellationToken);

        Task Reconnect(CancellationToken cancellationToken);
    }
}
