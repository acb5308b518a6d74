/*
 * Sends one status snapshot of this spooler to the job service and turns the outcome into a
 * boolean instead of an exception. Report builds the snapshot through the spooler info provider,
 * reads the spooler's ID from the current options, logs the target address and posts the status.
 * StatusReportingService calls it on each timer tick, and each call resolves the site server and
 * options afresh.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Rest;
using WelsaRio.Api.JobService;
using Spooler.Configuration.SiteServerResolution;
using Spooler.Options;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.JobServiceCommunication.StatusReporting.Internal
{
    /// <summary>
    /// Reporter which reports spooler's information to the job service.
    /// </summary>
    internal class StatusReporter : IStatusReporter
    {
        private readonly IJobService jobService;
        private readonly ILogger<StatusReporter> logger;
        private readonly ISiteServerProvider siteServerProvider;
        private readonly ISpoolerInfoProvider spoolerInfoProvider;
        private readonly IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusReporter"/> class.
        /// </summary>
        /// <param name="jobService">The job service.</param>
        /// <param name="spoolerInfoProvider">The spooler info provider.</param>
        /// <param name="siteServerProvider">The site server provider.</param>
        /// <param name="spoolerOptionsMonitor">The spooler options.</param>
        /// <param name="logger">The logger.</param>
        public StatusReporter(
            IJobService jobService,
            ISpoolerInfoProvider spoolerInfoProvider,
            ISiteServerProvider siteServerProvider,
            IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor,
            ILogger<StatusReporter> logger)
        {
            this.jobService = jobService;
            this.spoolerInfoProvider = spoolerInfoProvider;
            this.siteServerProvider = siteServerProvider;
            this.spoolerOptionsMonitor = spoolerOptionsMonitor;
            this.logger = logger;
        }

        /// <inheritdoc/>
        public async Task<bool> Report(CancellationToken cancellationToken)
        {
            try
            {
                var currentStatus = await spoolerInfoProvider.RetrieveCurrentStatus(cancellationToken);
                var spoolerId = spoolerOptionsMonitor.CurrentValue.Guid;
                // The site server is resolved here only for the log message; the request itself
                // goes through the injected job service client.
                logger.LogInformation(
                    "Reporting Spooler status {@SpoolerStatus} to the server {ServerAddress}",
                    currentStatus,
                    (await siteServerProvider.Retrieve()).GetJobServiceAddress());
                await jobService.SendSpoolerStatusAsync(spoolerId, currentStatus, cancellationToken);
            }
            catch (HttpOperationException e)
            {
                // HTTP failures raised by the REST client, such as a non-success status, are
                // logged with the server address and give false.
                logger.LogError(
                    e,
                    "Spooler status could not be reported to the server {ServerAddress}",
                    (await siteServerProvider.Retrieve()).GetJobServiceAddress());

                return false;
            }
            catch (Exception e)
            {
                // Any other error, including a cancelled token or a mode the mapping profile
                // cannot convert, is logged and gives false.
                logger.LogError(e, "Unexpected error occurred during Spooler status reporting");
                return false;
            }

            // True means only that the send call completed without an exception.
            return true;
        }
    }
}
