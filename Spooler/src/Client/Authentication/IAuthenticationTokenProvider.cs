/*
 * Obtains an ApiUser with an access token, either from a connected client (fresh or cached) or for
 * a user by password, card number or PIN.
 */
using Spooler.Client.Authentication;

namespace Spooler.Client.Authentication
{
    public interface IAuthenticationTokenProvider
    {
        Task<ApiUser> RetrieveTokenFromClient(string clientId, bool clearCache, CancellationToken cancellationToken);
        Task<ApiUser> RetrieveCachedTokenFromClient(string clientId, CancellationToken cancellationToken);
        /// <summary>
        /// The user lookups return nullable results; the authentication handlers treat null as
        /// rejected credentials.
        /// </summary>
        Task<ApiUser?> RetrieveTokenForUser(string username, string password);
        Task<ApiUser?> RetrieveTokenForUser(string cardNumber);
        Task<ApiUser?> RetrieveTokenForUserByPin(string pin);
    }
}
