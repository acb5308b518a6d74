/*
 * Loads a certificate from PEM files whose private key is password-encrypted, reading the paths
 * from the inherited CertificatePath and KeyPath.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography.X509Certificates;

namespace Spooler.Options.CloudServiceAccount;

public record EncryptedFilePemConfigurationOptions : AbstractFilePemConfigurationOptions
{
    [Required(ErrorMessage = "Password cannot be empty")]
    public required string Password { get; set; }


    public X509Certificate2 ToCertificate()
    {
        // Argument order is certificate path, password, key path.
        var cert = X509Certificate2.CreateFromEncryptedPemFile(CertificatePath, Password, KeyPath);

        return cert;
    }
}
