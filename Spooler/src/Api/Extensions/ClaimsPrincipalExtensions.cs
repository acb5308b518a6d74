using System.Security.Claims;
using Spooler.Api.Authentication;

namespace Spooler.Api.Extensions
{
    public static class ClaimsPrincipalExtensions
    {
        /// <summary>
        /// Returns the first claim of type UserClaims.Username and falls back to
        /// "preferred_username", so principals carrying either form resolve; null when neither is
        /// present.
        /// </summary>
        public static Claim? FindUsername(this ClaimsPrincipal principal)
        {
            // First try to find the old username claim
            var usernameClaim = principal.FindFirst(claim => claim.Type == UserClaims.Username);

            // If it's not found, then search for the new username claim 
            usernameClaim ??= principal.FindFirst(claim => claim.Type == "preferred_username");

            return usernameClaim;
        }
    }
}
