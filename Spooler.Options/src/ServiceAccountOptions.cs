namespace Spooler.Options;

/// <summary>
/// Client implementation of service account in server and jobservice
/// </summary>
public sealed record JobServiceAccountOptions : ServiceAccountOptions;

/// <summary>
/// Client implementation of service account in printer
/// </summary>
public sealed record PrintJobStorageAccountOptions : ServiceAccountOptions;

/// <summary>
/// As a record, it compares by value across Kind and both credential objects. Derived records also
/// compare their runtime type.
/// </summary>
public record ServiceAccountOptions
{
    /// <summary>
    /// Credentials kind
    /// </summary>
    public CloudServiceAccount.CredentialsKind Kind { get; set; }

    /// <summary>
    /// Which of these two credential objects applies is chosen by Kind.
    /// </summary>
    public CloudServiceAccount.OidcClientCertificateCredentials OidcClientCertificate { get; set; }
    public CloudServiceAccount.OidcPasswordCredentials OidcPassword { get; set; }
}
