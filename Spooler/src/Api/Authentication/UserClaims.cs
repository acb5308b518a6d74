/*
 * Claim type names written by CustomAuthenticationHandler for the signed-in user and read back
 * elsewhere.
 */
namespace Spooler.Api.Authentication
{
    public static class UserClaims
    {
        public static readonly string AccessToken = "AccessToken";
        public static readonly string Username = "Username";
        public static readonly string UserId = "UserId";
        public static readonly string TenantId = "tenant_id";
        public static readonly string LegacyTenantId = "internalTenantId";
    }
}
