/*
 * Names a CORS policy as a constant so registration and use share one spelling.
 */
namespace Spooler.Api
{
    public static class CorsPolicies
    {
        public const string AllowAllPolicy = "AllowAllPolicy";
    }
}
