/*
 * Holds the identity provider address, unset by default, and a client id with a default.
 */
namespace Spooler.Options;

public record IdentityProviderOptions
{
    public string IdentityProviderUrl { get; set; }

    public string Clientv3AuthProviderClientId { get; set; } = "job-service-client";
}
