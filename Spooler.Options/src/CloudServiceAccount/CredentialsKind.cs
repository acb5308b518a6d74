/*
 * The two ways OIDC credentials are supplied: client certificate or password.
 */
namespace Spooler.Options.CloudServiceAccount;

public enum CredentialsKind
{
    OidcClientCertificate,
    OidcPassword
}
