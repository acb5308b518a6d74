/*
 * Turns access tokens obtained through IClientService into ApiUser values on the client side. Both
 * retrieval methods ask the client service for a token and parse it. When parsing throws an
 * ArgumentException they log it and return null. The username, card and PIN lookups are not
 * supported here and throw.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Spooler.Client.Authentication;

namespace Spooler.Client.Connections;

internal class ClientAuthenticationTokenProvider : IAuthenticationTokenProvider
{
    private readonly IClientService clientService;
    private readonly ILogger<ClientAuthenticationTokenProvider> logger;

    public ClientAuthenticationTokenProvider(IClientService clientService,
        ILogger<ClientAuthenticationTokenProvider> logger)
    {
        this.clientService = clientService;
        this.logger = logger;
    }

    public async Task<ApiUser?> RetrieveTokenFromClient(string clientId, bool clearCache,
        CancellationToken cancellationToken)
    {
        string accessToken = await clientService.RetrieveToken(clientId, clearCache, cancellationToken);

        try
        {
            // Only ArgumentException from parsing is caught; other exceptions, including any
            // thrown by RetrieveToken above, reach the caller.
            return ApiUser.CreateFromToken(accessToken);
        }
        catch (System.ArgumentException argumentException)
        {
            logger.LogError(argumentException, "Error parsing access token from client");
        }

        return null;
    }

    public async Task<ApiUser?> RetrieveCachedTokenFromClient(string clientId, CancellationToken cancellationToken)
    {
        string? accessToken = await clientService!.RetrieveCachedToken(clientId, cancellationToken);

        // A missing cached token is logged as a warning and yields null without any attempt to
        // parse.
        if (accessToken == null)
        {
            logger.LogWarning("Could not retrieve cached access token from client {ClientId}", clientId);
            return null;
        }

        try
        {
            return ApiUser.CreateFromToken(accessToken);
        }
        catch (System.ArgumentException argumentException)
        {
            logger.LogError(argumentException, "Error parsing access token from client");
        }

        return null;
    }

    /// <summary>
    /// All three user lookups throw NotSupportedException, so only the client-token methods return
    /// users from this provider.
    /// </summary>
    public Task<ApiUser?> RetrieveTokenForUser(string username, string password)
    {
        throw new System.NotSupportedException();
    }

    public Task<ApiUser?> RetrieveTokenForUser(string cardNumber)
    {
        throw new System.NotSupportedException();
    }

    public Task<ApiUser?> RetrieveTokenForUserByPin(string pin)
    {
        throw new System.NotSupportedException();
    }
}
