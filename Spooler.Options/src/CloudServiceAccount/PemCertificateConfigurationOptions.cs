/*
 * Builds a certificate from inline certificate and key PEM text with
 * X509Certificate2.CreateFromPem, with no password involved.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography.X509Certificates;

namespace Spooler.Options.CloudServiceAccount;

public record PemCertificateConfigurationOptions : AbstractPemCertificateConfigurationOptions
{
    public X509Certificate2 ToCertificate()
    {
        var cert = X509Certificate2.CreateFromPem(Certificate, Key);

        return cert;
    }
}
