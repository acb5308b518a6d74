/*
 * Names two authorization policies as constants so registration and use share one spelling.
 */
namespace Spooler.Api.Authentication
{
    public static class AuthenticationPolicies
    {
        public const string IdentityServer = "IdentityServer";
        public const string CloudTerminal = "CloudTerminal";
    }
}
