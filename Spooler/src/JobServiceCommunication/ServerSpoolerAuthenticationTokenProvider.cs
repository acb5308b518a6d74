/*
 * Obtains access tokens from the site server's token endpoint, either for the spooler itself with
 * client credentials or for a user by password, card number or PIN. Each public method passes
 * GetToken a delegate that builds one IdentityModel token request. GetToken resolves the site
 * server, derives the endpoint URL, runs that delegate and wraps a successful response in an
 * ApiUser. Only the client-credentials token goes through GetTokenWithCaching and is kept in the
 * memory cache under the fixed key "RetrieveTokenFromClient", which RetrieveCachedTokenFromClient
 * reads without any network call. User tokens are fetched anew on every call.
 */
using IdentityModel.Client;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Spooler.Client.Authentication;
using Spooler.Configuration.SiteServerResolution;
using Spooler.Options;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.JobServiceCommunication
{
    /// <summary>
    /// The token provider implementation which retrieves an access token from a WelsaRio Server Connect service.
    /// </summary>
    internal class ServerSpoolerAuthenticationTokenProvider : IAuthenticationTokenProvider
    {
        private readonly IOptionsMonitor<ServerSpoolerAuthorityOptions> authorityOptionsMonitor;
        private readonly HttpClient httpClient;
        private readonly ILogger<ServerSpoolerAuthenticationTokenProvider> logger;
        private readonly ISiteServerProvider siteServerProvider;
        /// <summary>
        /// Holds at most the client-credentials token, keyed by the name of
        /// RetrieveTokenFromClient; user tokens are never stored.
        /// </summary>
        private readonly IMemoryCache tokenCache;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerSpoolerAuthenticationTokenProvider"/> class.
        /// </summary>
        /// <param name="httpClient">The HTTP client.</param>
        /// <param name="siteServerProvider">The site server provider.</param>
        /// <param name="tokenCache">The token cache.</param>
        /// <param name="authorityOptionsMonitor">The site server options.</param>
        /// <param name="logger">The logger.</param>
        public ServerSpoolerAuthenticationTokenProvider(
            HttpClient httpClient,
            ISiteServerProvider siteServerProvider,
            IMemoryCache tokenCache,
            IOptionsMonitor<ServerSpoolerAuthorityOptions> authorityOptionsMonitor,
            ILogger<ServerSpoolerAuthenticationTokenProvider> logger)
        {
            this.httpClient = httpClient;
            this.siteServerProvider = siteServerProvider;
            this.tokenCache = tokenCache;
            this.logger = logger;
            this.authorityOptionsMonitor = authorityOptionsMonitor;
        }

        /// <summary>
        /// Read on every request rather than captured at construction, so a changed client ID or
        /// secret applies to the next token request.
        /// </summary>
        private ServerSpoolerAuthorityOptions ServerSpoolerAuthorityOptions => authorityOptionsMonitor.CurrentValue;

        /// <inheritdoc/>
        public virtual async Task<ApiUser> RetrieveTokenFromClient(string clientId, bool clearCache, CancellationToken cancellationToken)
        {
            // With clearCache true any stored token is dropped and the server is always contacted;
            // with false a stored non-null token is returned without a request.
            return await GetTokenWithCaching(nameof(RetrieveTokenFromClient), clearCache, cancellationToken, (url, token) => httpClient.RequestClientCredentialsTokenAsync(new()
            {
                Address = url,
                ClientId = ServerSpoolerAuthorityOptions.ClientId,
                ClientSecret = ServerSpoolerAuthorityOptions.ClientSecret,
            }, token));
        }

        /// <inheritdoc/>
        public Task<ApiUser> RetrieveCachedTokenFromClient(string clientId, CancellationToken cancellationToken) =>
            Task.FromResult(GetCachedToken(nameof(RetrieveTokenFromClient)));

        /// <inheritdoc/>
        public Task<ApiUser> RetrieveTokenForUser(string username, string password)
        {
            // User logins use the password grant and bypass the cache; they cannot be cancelled
            // because CancellationToken.None is passed down to the HTTP request.
            return GetToken(CancellationToken.None, (url, token) =>
                httpClient.RequestPasswordTokenAsync(new()
                {
                    Address = url,
                    ClientId = ServerSpoolerAuthorityOptions.ClientId,
                    ClientSecret = ServerSpoolerAuthorityOptions.ClientSecret,
                    UserName = username,
                    Password = password,
                }, token));
        }

        /// <inheritdoc/>
        public Task<ApiUser> RetrieveTokenForUser(string cardNumber)
        {
            // Same as the password login but with the custom grant type card_number, the number
            // sent as an extra form parameter of that name.
            return GetToken(CancellationToken.None, (url, token) =>
                httpClient.RequestTokenAsync(new()
                {
                    Address = url,
                    ClientId = ServerSpoolerAuthorityOptions.ClientId,
                    ClientSecret = ServerSpoolerAuthorityOptions.ClientSecret,
                    GrantType = "card_number",
                    Parameters = { { "card_number", cardNumber } }
                }, token)
            );
        }

        /// <inheritdoc/>
        public Task<ApiUser> RetrieveTokenForUserByPin(string pin)
        {
            return GetToken(CancellationToken.None, (url, token) =>
                httpClient.RequestTokenAsync(new()
                {
                    Address = url,
                    ClientId = ServerSpoolerAuthorityOptions.ClientId,
                    ClientSecret = ServerSpoolerAuthorityOptions.ClientSecret,
                    GrantType = "pin",
                    Parameters = { { "pin", pin } }
                }, token)
            );
        }

        private async Task<ApiUser> GetToken(
            CancellationToken cancellationToken,
            Func<string, CancellationToken, Task<IdentityModel.Client.TokenResponse>> tokenFunction)
        {
            logger.LogInformation("Getting access token from site server");
            // The site server is resolved on each call, so a change of server applies to the next
            // request; an exception from resolving it is not caught here.
            var siteServer = await siteServerProvider.Retrieve();
            var jobServiceAddress = siteServer.GetJobServiceAddress();
            // The endpoint is the job service address with /connect/token appended by plain string
            // joining.
            var tokenUrl = $"{jobServiceAddress}/connect/token";

            var tokenResponse = await tokenFunction(tokenUrl, cancellationToken);

            // IdentityModel sets IsError both for an error answer from the server and for a
            // request that failed, so either case is logged and ends as null; callers must expect
            // a null ApiUser.
            if (tokenResponse.IsError)
            {
                logger.LogError(
                    "Getting token from site server at {SiteServer} failed with status code {StatusCode}/{StatusCodeReason} and error {Error}",
                    jobServiceAddress,
                    tokenResponse.HttpStatusCode,
                    tokenResponse.HttpErrorReason,
                    tokenResponse.ErrorDescription);
                return null;
            }

            logger.LogInformation("Access token was acquired from site server {SiteServer}", jobServiceAddress);

            return ApiUser.CreateFromToken(tokenResponse.AccessToken);
        }

        private ApiUser GetCachedToken(string tokenCacheKey)
        {
            // TryGetValue can succeed with a stored null left by a failed fetch in
            // GetTokenWithCaching; the null check makes that count as a miss, so the next call
            // fetches again.
            if (tokenCache.TryGetValue<ApiUser>(tokenCacheKey, out var cachedToken) && cachedToken != null)
            {
                logger.LogDebug("Access token was found in cache");
            }

            return cachedToken;
        }

        private async Task<ApiUser> GetTokenWithCaching(
            string tokenCacheKey,
            bool clearCache,
            CancellationToken cancellationToken,
            Func<string, CancellationToken, Task<IdentityModel.Client.TokenResponse>> tokenFunction)
        {
            if (!clearCache)
            {
                var cachedToken = GetCachedToken(tokenCacheKey);
                if (cachedToken != null)
                {
                    logger.LogDebug("Access token was found in cache");
                    return cachedToken;
                }
            }

            // Removing before the fetch means a forced refresh never leaves the old token in
            // place, even if the new fetch throws.
            tokenCache.Remove(tokenCacheKey);

            var token = await GetToken(cancellationToken, tokenFunction);

            // The result is stored even when it is null; no expiration options are given, so the
            // entry changes only when a later call fetches again.
            tokenCache.Set(tokenCacheKey, token);

            return token;
        }
    }
}
