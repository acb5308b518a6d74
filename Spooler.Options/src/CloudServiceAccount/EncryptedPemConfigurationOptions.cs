/*
 * Builds a certificate from inline PEM text whose key is encrypted, adding a required Password to
 * the shared Certificate and Key.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography.X509Certificates;

namespace Spooler.Options.CloudServiceAccount;

public record EncryptedPemConfigurationOptions : AbstractPemCertificateConfigurationOptions
{
    [Required(ErrorMessage = "Password cannot be empty")]
    public required string Password { get; set; }


    public X509Certificate2 ToCertificate()
    {
        var cert = X509Certificate2.CreateFromEncryptedPem(Certificate, Key, Password);

        return cert;
    }
}
