/*
 * OIDC credentials that authenticate with a client certificate; the nested certificate options are
 * required and are validated as an object in turn.
 */
using System.ComponentModel.DataAnnotations;
using Cirrus.Extensions.Configuration.Binder.DataAnnotations;

namespace Spooler.Options.CloudServiceAccount;

public record OidcClientCertificateCredentials : AbstractOidcCredentials
{
    [Required(ErrorMessage = "Certificate credentials cannot be empty")]
    [ValidateObject]
    public required CertificateConfigurationOptions ClientCertificate { get; set; }
}
