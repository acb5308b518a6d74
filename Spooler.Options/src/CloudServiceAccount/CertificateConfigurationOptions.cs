/*
 * Binds a certificate choice from configuration and turns it into an X509Certificate2. Kind picks
 * which one of four nested option objects applies. Each nested property is marked as required for
 * its own Kind value and is validated as an object. ToCertificate then hands off to the chosen
 * object's own ToCertificate.
 */
using System.ComponentModel.DataAnnotations;
using Cirrus.Extensions.Configuration.Binder.DataAnnotations;
using System.Security.Cryptography.X509Certificates;

namespace Spooler.Options.CloudServiceAccount;

public record CertificateConfigurationOptions
{
    [Required(ErrorMessage = "Kind cannot be empty")] public CertificateConfigurationKind Kind { get; set; }

    [RequiredIfAny(requiredValue: nameof(Kind), anyValue: new object[] { CertificateConfigurationKind.Pem })]
    [ValidateObject]
    public PemCertificateConfigurationOptions? Pem { get; set; } = null;

    [RequiredIfAny(requiredValue: nameof(Kind), anyValue: new object[] { CertificateConfigurationKind.EncryptedPem })]
    [ValidateObject]
    public EncryptedPemConfigurationOptions? EncryptedPem { get; set; } = null;

    [RequiredIf(requiredValue: nameof(Kind), value: CertificateConfigurationKind.FilePem)]
    [ValidateObject]
    public FilePemConfigurationOptions? FilePem { get; set; } = null;

    [RequiredIfAny(requiredValue: nameof(Kind), anyValue: new object[] { CertificateConfigurationKind.EncryptedFilePem })]
    [ValidateObject]
    public EncryptedFilePemConfigurationOptions? EncryptedFilePem { get; set; } = null;


    public X509Certificate2 ToCertificate()
    {
        // Only the property matching Kind is read; that property must be set, because the arm
        // calls it without a null check. A Kind outside the four members, such as a value cast
        // from an integer, throws ArgumentOutOfRangeException.
        var cert = Kind switch
        {
            CertificateConfigurationKind.Pem => Pem.ToCertificate(),
            CertificateConfigurationKind.EncryptedPem => EncryptedPem.ToCertificate(),
            CertificateConfigurationKind.FilePem => FilePem.ToCertificate(),
            CertificateConfigurationKind.EncryptedFilePem => EncryptedFilePem.ToCertificate(),
            _ => throw new ArgumentOutOfRangeException(paramName: nameof(Kind), Kind.ToString())
        };

        return cert;
    }
}
