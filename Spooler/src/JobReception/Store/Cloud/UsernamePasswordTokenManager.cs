/*
 * Obtains and caches an OIDC access token through the resource-owner password grant for one
 * service account's options. GetToken serializes callers through a one-slot semaphore. Only when
 * the cache is empty, near expiry or renewal is forced does it call RefreshToken, which first
 * fetches the discovery document to find the token endpoint and then requests a token. The cached
 * response and its refresh time are shared state, written only while the semaphore is held.
 * GetTenantId reuses GetToken and reads the tenant claim from the returned JWT.
 */
using System.IdentityModel.Tokens.Jwt;
using IdentityModel.Client;
using Microsoft.Extensions.Logging;
using Spooler.Api.Authentication;
using Spooler.Options;
using Spooler.Options.CloudServiceAccount;

namespace Spooler.JobReception.Store.Cloud;

internal class UsernamePasswordTokenManager<TService> : ICloudTokenManager<TService> where TService : ServiceAccountOptions
{
    private readonly OidcPasswordCredentials credentials;
    private readonly HttpClient httpClient;
    private readonly ILogger<UsernamePasswordTokenManager<TService>> logger;

    /// <summary>
    /// HttpClient will only be used to get token and ignored if cachedToken is still valid
    /// </summary>
    public UsernamePasswordTokenManager(HttpClient httpClient, TService options, ILogger<UsernamePasswordTokenManager<TService>> logger)
    {
        // Only OidcPassword credentials are accepted, so other kinds fail at construction rather
        // than on the first token request.
        if (options.Kind != CredentialsKind.OidcPassword)
        {
            throw new ArgumentException($"{GetType().Name} requires password credential options");
        }

        this.httpClient = httpClient;
        credentials = options.OidcPassword;
        this.logger = logger;
    }

    private TokenResponse cachedToken;
    private DateTime timeToRefreshToken;
    private readonly SemaphoreSlim semaphoreSlim = new(1);

    /// <summary>
    /// Gets already cached token or, in case it's not valid, tries to get a new one from the token server. If the token cannot be retrieved,
    /// a <see cref="TokenManagerException"/> is thrown.
    /// </summary>
    public async Task<string> GetToken(bool forceRenewal = false, CancellationToken cancellationToken = default)
    {
        // Cancellation while waiting throws before the try block, so Release is not called for a
        // slot that was never taken.
        await semaphoreSlim.WaitAsync(cancellationToken);

        try
        {
            // Concurrent callers with an expired token wait for one refresh; later callers see the
            // new token and skip refreshing unless they force renewal.
            if (forceRenewal || !HasValidToken())
            {
                await RefreshToken(cancellationToken);
            }

            return cachedToken.AccessToken;
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }

    public async Task<string> GetTenantId(CancellationToken cancellationToken = default)
    {
        var jwtHandler = new JwtSecurityTokenHandler();
        // The token is only parsed, not validated; the first claim matching either tenant claim
        // type, ignoring case, wins, and null is returned if none exists.
        var jwt = jwtHandler.ReadJwtToken(await GetToken(false, cancellationToken));

        var claim = jwt.Claims.FirstOrDefault(claim => claim.Type.Equals(UserClaims.TenantId, StringComparison.OrdinalIgnoreCase) ||
                                                       claim.Type.Equals(UserClaims.LegacyTenantId, StringComparison.OrdinalIgnoreCase));

        return claim?.Value;
    }

    private async Task RefreshToken(CancellationToken cancellationToken)
    {
        var discoveryDocumentResponse = await GetDiscoverDocumentResponse(cancellationToken);

        var response = await httpClient.RequestPasswordTokenAsync(new PasswordTokenRequest
        {
            Address = discoveryDocumentResponse.TokenEndpoint,
            GrantType = credentials.GrantType,
            ClientId = credentials.ClientId,
            ClientSecret = credentials.ClientSecret,
            UserName = credentials.Username,
            Password = credentials.Password,
            Scope = credentials.Scopes,
        }, cancellationToken: cancellationToken);

        // On failure the previously cached token and refresh time stay unchanged.
        if (response is null || response.IsError)
        {
            throw new TokenManagerException("Token could not be retrieved");
        }

        // Stores the expiry moment; for example, an ExpiresIn of 3600 gives now plus one hour.
        timeToRefreshToken = DateTime.Now.AddSeconds(response.ExpiresIn);
        cachedToken = response;
    }

    private bool HasValidToken()
    {
        if (cachedToken != null)
        {
            // The token counts as expired RefreshThreshold early: with a one-hour lifetime and a
            // five-minute threshold, renewal starts after 55 minutes.
            if (DateTime.Now.Add(credentials.RefreshThreshold) >= timeToRefreshToken)
            {
                return false;
            }

            return true;
        }

        return false;
    }

    private async Task<DiscoveryDocumentResponse> GetDiscoverDocumentResponse(CancellationToken cancellationToken)
    {
        var discoveryDocumentResponse = await httpClient.GetDiscoveryDocumentAsync(credentials.Authority, cancellationToken);

        // A missing token endpoint is treated the same as an error response.
        if (discoveryDocumentResponse is null || discoveryDocumentResponse.IsError || string.IsNullOrEmpty(discoveryDocumentResponse.TokenEndpoint))
        {
            logger.LogError(discoveryDocumentResponse?.Exception, "Unable to get token from {credentialsAuthority}, error: {discoveryDocumentError}",
                credentials.Authority, discoveryDocumentResponse?.Error);

            throw new TokenManagerException($"Could not get token endpoint from {credentials.Authority}", discoveryDocumentResponse?.Exception);
        }

        return discoveryDocumentResponse;
    }
}
