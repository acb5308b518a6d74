/*
 * Declares a queue of one command type, with ValueTask-based enqueue and dequeue, so one side can
 * feed commands in and another take them out.
 */
using System.Threading;
using System.Threading.Tasks;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.Commands.Handling
{
    public interface ICommandHandlingQueue<T>
        where T : Command
    {
        public ValueTask EnqueueCommandForProcessing(T command, CancellationToken cancellationToken);

        public ValueTask<T> DequeueCommandForProcessing(CancellationToken cancellationToken);
    }
}
