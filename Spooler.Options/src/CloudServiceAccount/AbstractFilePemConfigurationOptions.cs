/*
 * Base record holding optional file paths to a certificate and its key.
 */
namespace Spooler.Options.CloudServiceAccount;

public abstract record AbstractFilePemConfigurationOptions
{
    public string? CertificatePath { get; set; }
    public string? KeyPath { get; set; }
}
