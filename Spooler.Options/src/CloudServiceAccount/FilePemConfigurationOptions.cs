/*
 * Loads a certificate and its key, without a password, from the two PEM files named by the
 * inherited CertificatePath and KeyPath.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography.X509Certificates;

namespace Spooler.Options.CloudServiceAccount;

public record FilePemConfigurationOptions : AbstractFilePemConfigurationOptions
{
    public X509Certificate2 ToCertificate()
    {
        var cert = X509Certificate2.CreateFromPemFile(CertificatePath, KeyPath);

        return cert;
    }
}
