/*
 * Obtains OAuth access tokens for a service account from an OpenID Connect authority and caches
 * them until they near expiry. Each refresh first reads the authority's discovery document to find
 * the token endpoint. It then requests a token with the configured grant type, client id, secret
 * and scopes. GetToken holds a one-slot semaphore around the check-and-refresh, so concurrent
 * callers queue, only one refresh runs at a time, and later callers reuse the cached token.
 * GetTenantId builds on GetToken and reads a tenant claim from the token.
 */
using IdentityModel.Client;
using IdentityModel;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Spooler.Api.Authentication;
using Spooler.Options;
using Spooler.Options.CloudServiceAccount;

namespace Spooler.JobReception.Store.Cloud
{
    internal class ClientCertificateTokenManager<TService> : ICloudTokenManager<TService>
        where TService : ServiceAccountOptions
    {
        /// <summary>
        /// Credential block from the options, holding the authority, grant type, client id and
        /// secret, scopes and refresh threshold.
        /// </summary>
        private readonly OidcClientCertificateCredentials credentials;
        private readonly HttpClient httpClient;
        private readonly ILogger<ClientCertificateTokenManager<TService>> logger;

        /// <summary>
        /// Admits one caller at a time into GetToken, so a refresh never runs twice in parallel and
        /// cachedToken and timeToRefreshToken change together.
        /// </summary>
        private readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1);

        public ClientCertificateTokenManager(HttpClient httpClient, TService options, ILogger<ClientCertificateTokenManager<TService>> logger)
        {
            // Only options whose Kind is OidcClientCertificate are accepted; any other kind fails
            // at construction rather than at the first token request.
            if (options.Kind != CredentialsKind.OidcClientCertificate)
            {
                throw new ArgumentException($"{GetType().Name} requires certificate credential options");
            }

            this.httpClient = httpClient;
            this.credentials = options.OidcClientCertificate;
            this.logger = logger;
        }

        public async Task<string> GetToken(bool forceRenewal = false, CancellationToken cancellationToken = default)
        {
            await semaphoreSlim.WaitAsync(cancellationToken);

            try
            {
                // forceRenewal refreshes even while the cached token is still inside its window,
                // which is what the 401 path of AccessTokenHandler relies on.
                if (forceRenewal || (HasValidToken() is false))
                {
                    await RefreshToken(cancellationToken);
                }

                // If RefreshToken throws, the exception leaves through finally, the semaphore is
                // released and the previously cached token stays in place.
                return cachedToken.AccessToken;
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }


        public async Task<string> GetTenantId(CancellationToken cancellationToken = default)
        {
            var jwtSecurityTokenHandler = new JwtSecurityTokenHandler();
            var token = await GetToken(cancellationToken: cancellationToken);

            // ReadJwtToken only parses the token; it does not check signature or lifetime, and it
            // throws if the string is not a JWT.
            var jsonToken = jwtSecurityTokenHandler.ReadJwtToken(token);

            // The first claim whose type matches either tenant claim name, ignoring case, is used;
            // the result is null when neither is present.
            return jsonToken.Claims
                .FirstOrDefault(claim => claim.Type.Equals(UserClaims.TenantId, StringComparison.OrdinalIgnoreCase) ||
                                         claim.Type.Equals(UserClaims.LegacyTenantId, StringComparison.OrdinalIgnoreCase)
                ) ?.Value;
        }

        private async Task RefreshToken(CancellationToken cancellationToken)
        {
            DiscoveryDocumentResponse disco = await GetDiscoverDocumentResponse(cancellationToken);
            
            var tokenResponse = await httpClient.RequestTokenAsync(             
                new TokenRequest
                {
                    Address      = disco.TokenEndpoint,
                    GrantType    = credentials.GrantType,                                  
                    ClientId     = credentials.ClientId,
                    ClientSecret = credentials.ClientSecret,
                    Parameters   = { {OidcConstants.TokenRequest.Scope, credentials.Scopes} }
                }, 
                cancellationToken);

            if (tokenResponse is null || tokenResponse.IsError)
            {
                throw new TokenManagerException($"Token could not be retrieved");
            }

            // Expiry is kept in local time as now plus ExpiresIn seconds; HasValidToken subtracts
            // the refresh threshold from it.
            timeToRefreshToken = DateTime.Now.AddSeconds(tokenResponse.ExpiresIn);
            cachedToken = tokenResponse;
        }

        /// <summary>
        /// E.g. with ExpiresIn 3600 and a 5 minute RefreshThreshold, the token counts as valid for
        /// about the first 55 minutes after it was fetched; a zero threshold keeps it until expiry.
        /// </summary>
        private bool HasValidToken()
            => cachedToken is not null &&
               DateTime.Now.Add(credentials.RefreshThreshold) < timeToRefreshToken;

        private async Task<DiscoveryDocumentResponse> GetDiscoverDocumentResponse(CancellationToken cancellationToken)
        {
            DiscoveryDocumentResponse disco = await httpClient.GetDiscoveryDocumentAsync(credentials.Authority, cancellationToken);
            // A missing token endpoint is treated like a discovery error, since the token request
            // would otherwise have no address.
            if (null == disco || disco.IsError || string.IsNullOrEmpty(disco.TokenEndpoint))
            {
                logger.LogError(disco?.Exception, "Unable to get token from {credentialsAuthority}, error: {discoveryDocumentError}", credentials.Authority, disco?.Error);
                throw new TokenManagerException($"Could not get token endpoint from {credentials.Authority}", disco?.Exception);
            }

            return disco;
        }

        private IdentityModel.Client.TokenResponse cachedToken;
        /// <summary>
        /// MinValue marks that no token has been fetched yet; HasValidToken also checks cachedToken
        /// for null.
        /// </summary>
        private DateTime                           timeToRefreshToken = DateTime.MinValue;
    }
}
