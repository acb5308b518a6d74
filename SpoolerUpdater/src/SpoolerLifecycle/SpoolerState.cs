/*
 * Checks whether a Spooler answers on a given local port by calling its liveness endpoint. Any
 * exception during the call, cancellation included, is logged as a warning and reported as false.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using WelsaRio.Api.Spooler;

namespace SpoolerUpdater.SpoolerLifecycle
{
    public class SpoolerState : ISpoolerState
    {
        private readonly ILogger logger;

        public SpoolerState(ILogger<SpoolerState> logger)
        {
            this.logger = logger;
        }

        public async Task<bool> IsRunning(int spoolerPort, CancellationToken token)
        {
            try
            {
                // A new client is built on each call and bound to the loopback address, so only a
                // Spooler on this machine is probed.
                var httpClient = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{spoolerPort}") };

                var spooler = new WelsaRio.Api.Spooler.Spooler(httpClient);
                await spooler.GetLivenessAsync(token);
                return true;
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Spooler has not returned a correct response from health check");
                return false;
            }
        }
    }
}
