/*
 * Declares the handler for one command type; Handle takes the command and a cancellation token and
 * returns a bool.
 */
using System.Threading;
using System.Threading.Tasks;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.Commands.Handlers
{
    public interface ICommandHandler<in T> where T : Command
    {
        public Task<bool> Handle(T command, CancellationToken cancellationToken);
    }
}
