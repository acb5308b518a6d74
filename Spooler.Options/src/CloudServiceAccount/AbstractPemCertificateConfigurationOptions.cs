/*
 * Shared base for inline PEM certificate options: holds the certificate and private key PEM text,
 * both required and non-empty.
 */
using System.ComponentModel.DataAnnotations;

namespace Spooler.Options.CloudServiceAccount;

public abstract record AbstractPemCertificateConfigurationOptions
{
    [Required(ErrorMessage = "Certificate cannot be empty")]
    public required string Certificate { get; set; }

    [Required(ErrorMessage = "Key cannot be empty")]
    public required string Key { get; set; }
}
