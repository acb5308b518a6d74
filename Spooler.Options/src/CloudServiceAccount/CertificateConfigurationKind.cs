/*
 * Names the four certificate sources: inline or file PEM, each optionally password-encrypted.
 */
namespace Spooler.Options.CloudServiceAccount;

public enum CertificateConfigurationKind
{
    Pem,
    EncryptedPem,
    FilePem,
    EncryptedFilePem
}
