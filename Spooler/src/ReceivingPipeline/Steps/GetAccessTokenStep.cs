/*
 * Obtains an access token for the user who sent the job and stores it in the context under
 * "AccessToken". Validate keeps the JobInfo for the user name and job Id. Execute first decides
 * whether authentication can be skipped. If not, it requires a live site server connection and
 * asks the token provider, retrying once with the clear flag set. Any failure returns false, and
 * CancelPipelineOnError is true for this step.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Pipeline.Context;
using Pipeline.Steps;
using Spooler.Client.Authentication;
using Spooler.Configuration.SiteServerResolution;
using Spooler.Domain;
using Spooler.JobServiceCommunication;
using Spooler.Options;

namespace Spooler.ReceivingPipeline.Steps
{
    class GetAccessTokenStep : PipelineStep
    {
        private readonly IAuthenticationTokenProvider authenticationTokenProvider;
        private readonly ISiteServerConnection siteServerConnection;
        private readonly ISiteServerProvider siteServerProvider;
        private readonly IOptions<SpoolerOptions> spoolerOptions;

        public GetAccessTokenStep(
            ISiteServerConnection siteServerConnection,
            ISiteServerProvider siteServerProvider,
            IAuthenticationTokenProvider authenticationTokenProvider,
            IOptions<SpoolerOptions> spoolerOptions,
            ILogger<GetAccessTokenStep> logger) : base(logger)
        {
            this.siteServerConnection = siteServerConnection;
            this.siteServerProvider = siteServerProvider;
            this.authenticationTokenProvider = authenticationTokenProvider;
            this.spoolerOptions = spoolerOptions;
        }

        private JobInfo JobInfo { get; set; }

        /// <summary>
        /// Read through IOptions.Value on each access, not stored at construction.
        /// </summary>
        private SpoolerOptions SpoolerOptions => spoolerOptions.Value;

        public override bool CancelPipelineOnError => true;

        protected override bool Validate(IPipelineContext context)
        {
            if (!context.TryGetKeyAndCheckType("JobInfo", out JobInfo jobInfo))
            {
                return false;
            }

            JobInfo = jobInfo;
            return true;
        }

        protected override async Task<bool> Execute(IPipelineContext context, CancellationToken cancellationToken)
        {
            string accessToken = null;

            // Only Server mode can skip authentication, and only when the provider reports the
            // current site server on localhost. In every other mode the await is skipped and the
            // flag stays false. For example, Server mode with a remote site server still goes
            // through the connection check and the token request.
            bool isSpoolerServerOnLocalhost = SpoolerOptions.Mode == SpoolerMode.Server;
            if (isSpoolerServerOnLocalhost)
            {
                isSpoolerServerOnLocalhost = await siteServerProvider.IsCurrentSiteServerOnLocalhost();
            }

            if (isSpoolerServerOnLocalhost)
            {
                logger.LogInformation("Skipping authentication token negotiation as current site server is on localhost");
            }
            else
            {
                bool isConnectedToSiteServer = siteServerConnection.IsConnected;
                if (!isConnectedToSiteServer)
                {
                    logger.LogInformation("Canceling job receiving pipeline due to lack of connection to site server. Authentication cannot proceed");

                    return false;
                }

                accessToken = await GetOrRefreshAccessToken(cancellationToken);
                if (string.IsNullOrEmpty(accessToken))
                {
                    logger.LogError("Received null or empty access token. Terminating pipeline");

                    return false;
                }
            }

            // Written on both success paths; after the localhost skip the stored value is null, so
            // the key is present but holds null.
            context.Items["AccessToken"] = accessToken;

            return true;
        }

        /// <summary>
        /// The first request passes false and the retry passes true, matching the log text about
        /// clearing cached credentials. A second null user yields a null token, which Execute
        /// rejects as empty.
        /// </summary>
        private async Task<string> GetOrRefreshAccessToken(CancellationToken cancellationToken)
        {
            logger.LogInformation("Waiting for authentication token from user {Username} for job with GUID {JobGuid}", JobInfo.ReceivedUserName, JobInfo.Id);

            var user = await authenticationTokenProvider.RetrieveTokenFromClient(JobInfo.ReceivedUserName, false, cancellationToken);
            if (user == null)
            {
                logger.LogWarning("There was a problem requesting an access token. Will try to request it again with clearing any cached credentials");

                user = await authenticationTokenProvider.RetrieveTokenFromClient(JobInfo.ReceivedUserName, true, cancellationToken);
            }

            return user?.AccessToken;
        }
    }
}
