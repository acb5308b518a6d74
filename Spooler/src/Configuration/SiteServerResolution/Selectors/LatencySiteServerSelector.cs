/*
 * Picks the site server with the shortest TCP connect time to its job service port. All servers
 * are probed at once on the thread pool and each latency is logged. A server whose connect fails
 * counts as TimeSpan.MaxValue, so it is picked only if every probe fails. An empty input makes
 * First throw InvalidOperationException.
 */
using Microsoft.Extensions.Logging;
using Spooler.Options;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Spooler.Configuration.SiteServerResolution.Selectors
{
    internal class LatencySiteServerSelector : ISiteServerSelector
    {
        private readonly ILogger<LatencySiteServerSelector> logger;

        public LatencySiteServerSelector(ILogger<LatencySiteServerSelector> logger)
        {
            this.logger = logger;
        }

        public async Task<SiteServer> Select(IEnumerable<SiteServer> siteServers)
        {
            var measureLatency = await MeasureLatencies(siteServers);
            
            // Example: latencies of 40 ms, 12 ms and MaxValue pick the 12 ms server. OrderBy is
            // stable, so on a tie the server that came first in the input wins.
            return measureLatency.OrderBy(result => result.Item2).First().Item1;
        }

        private async Task<IEnumerable<(SiteServer, TimeSpan)>> MeasureLatencies(IEnumerable<SiteServer> siteServers)
        {
            return await Task.WhenAll(siteServers.Select(siteServer => Task.Run(async () =>
            {
                var latency = await MeasureLatency(siteServer);
                logger.LogInformation("Measured a {Latency} ms latency to site server {@SiteServer}", latency.TotalMilliseconds, siteServer);

                return (siteServer, latency);
            })));
        }

        /// <summary>
        /// Being virtual, this can be overridden to supply latencies without network access.
        /// </summary>
        protected virtual async Task<TimeSpan> MeasureLatency(SiteServer siteServer)
        {
            // A linger option with a zero timeout makes disposal reset the connection immediately
            // instead of closing it gracefully.
            using var tcpClient = new TcpClient { LingerState = new LingerOption(true, 0) };

            var sw = Stopwatch.StartNew();

            try
            {
                // Only a SocketException is caught here; any other exception propagates out of
                // Select.
                await tcpClient.ConnectAsync(siteServer.Host, siteServer.JobServicePort);
            }
            catch (SocketException e)
            {
                logger.LogError(e, "Latency to site server {@SiteServer} could not be measured", siteServer);

                return TimeSpan.MaxValue;
            }
            finally
            {
                sw.Stop();
            }

            return sw.Elapsed;
        }
    }
}
