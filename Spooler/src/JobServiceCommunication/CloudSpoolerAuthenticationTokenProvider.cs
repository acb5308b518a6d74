/*
 * Supplies access tokens in cloud mode from a token manager bound to the JobService account
 * options, instead of the per-client retrieval of the server provider it extends. The base class
 * still gets the HTTP client, site server provider, token cache, authority options and logger it
 * needs; only RetrieveTokenFromClient is replaced. The clearCache flag passes straight through, so
 * a forced refresh after a 401 reaches the token manager.
 */
using System;
using System.Threading;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Spooler.Client.Authentication;
using Spooler.Configuration.SiteServerResolution;
using Spooler.Options;
using Spooler.JobReception.Store.Cloud;

namespace Spooler.JobServiceCommunication
{
    internal class CloudSpoolerAuthenticationTokenProvider : ServerSpoolerAuthenticationTokenProvider
    {
        private readonly ICloudTokenManager<JobServiceAccountOptions> tokenManager;

        public CloudSpoolerAuthenticationTokenProvider(
            ICloudTokenManager<JobServiceAccountOptions> tokenManager,
            HttpClient httpClient,
            ISiteServerProvider siteServerProvider,
            IMemoryCache tokenCache,
            IOptionsMonitor<ServerSpoolerAuthorityOptions> authorityOptionsMonitor,
            ILogger<ServerSpoolerAuthenticationTokenProvider> logger
            ) : base(httpClient, siteServerProvider, tokenCache, authorityOptionsMonitor, logger)
        {
            this.tokenManager = tokenManager;
        }

        /// <summary>
        /// Cloud tokens don't depend on <paramref name="clientId"/>.
        /// </summary>
        public override async Task<ApiUser> RetrieveTokenFromClient(string clientId, bool clearCache, CancellationToken cancellationToken)
        {
            // Wraps the manager's token in an ApiUser so callers read AccessToken the same way as
            // with the server provider.
            return ApiUser.CreateFromToken(await tokenManager.GetToken(clearCache, cancellationToken));
        }
    }
}
