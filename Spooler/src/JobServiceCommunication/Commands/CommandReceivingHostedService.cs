using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.JobServiceCommunication.Commands
{
    /// <summary>
    /// Custom hosted service for receiving Commands.
    /// </summary>
    internal class CommandReceivingHostedService : IHostedService
    {
        private readonly ICommandReceivingService commandReceivingService;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandReceivingHostedService"/> class.
        /// </summary>
        /// <param name="commandReceivingService">The command receiving service.</param>
        /// <param name="logger">The logger.</param>
        public CommandReceivingHostedService(
            ICommandReceivingService commandReceivingService,
            ILogger<CommandReceivingHostedService> logger)
        {
            // The logger parameter is accepted but not kept, so this service writes no log
            // entries.
            this.commandReceivingService = commandReceivingService;
        }

        /// <inheritdoc/>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Start is not awaited, so the host treats the service as started at once. The startup
            // cancellation token is passed on to the receiving service.
            commandReceivingService.Start(cancellationToken);

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public async Task StopAsync(CancellationToken cancellationToken)
        {
            // This waits for the receiving service to stop, bounded by the host's shutdown token.
            await commandReceivingService.Stop(cancellationToken);
        }
    }
}
