/*
 * Describes where one certificate comes from, either a certificate store (name, location,
 * thumbprint) or a file plus password, and loads it. ToCertificates checks the store settings
 * first and falls back to the file only when the store group is incomplete. A partly filled group
 * produces a warning rather than an error. It returns the chosen certificate with a collection to
 * serve as its chain, or null when neither source is fully configured, so callers decide what
 * missing configuration means.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.Logging;

namespace Cirrus.Certificates.Extensions
{
    public record CertificateConfigurationRecord
    {
        public string? Thumbprint { get; set; }
        public StoreName? StoreName { get; set; }
        public StoreLocation? StoreLocation { get; set; }
        public string? FilePath { get; set; }
        public string? Password { get; set; }
        /// <summary>
        /// When true, the store search includes certificates that fail validation, and certificates
        /// from a file skip the Verify check.
        /// </summary>
        public bool AllowInvalid { get; set; } = true;

        /// <summary>
        /// All three store values are needed; the Could* properties detect a partly filled group so
        /// it can be warned about.
        /// </summary>
        public bool IsInStore => StoreName != null && StoreLocation != null && !string.IsNullOrEmpty(Thumbprint);
        public bool CouldBeInStore => StoreName != null || StoreLocation != null || !string.IsNullOrEmpty(Thumbprint);

        /// <summary>
        /// An empty Password still counts as given; only null marks it missing.
        /// </summary>
        public bool IsInFile => !string.IsNullOrEmpty(FilePath) && Password != null;
        public bool CouldBeInFile => !string.IsNullOrEmpty(FilePath) || Password != null;
        public (X509Certificate2 Certificate, X509Certificate2Collection CertificateChain)? ToCertificates(ILogger logger, string logHint)
        {
            if (IsInStore)
            {
                logger.LogInformation("Loading {Kind} certificate from store {StoreName}, location {StoreLocation} with thumbprint {Thumbprint}",
                    logHint, StoreName!.Value, StoreLocation!.Value, Thumbprint);

                using var store = new X509Store(StoreName.Value, StoreLocation.Value);

                store.Open(OpenFlags.ReadOnly);

                // With validOnly set, certificates that fail validation are excluded, so an
                // invalid match surfaces as the not-found exception below.
                var result = store.Certificates.Find(
                  X509FindType.FindByThumbprint,
                  Thumbprint!,
                  validOnly: !AllowInvalid);

                if (result.Count == 0)
                {
                    throw new InvalidOperationException(
                        $"{logHint} certificate from {StoreName!.Value} in {StoreLocation!.Value} could not be found.");
                }

                // Only the first match is used, and the chain holds just that certificate.
                return (result[0], new X509Certificate2Collection(result[0]));
            }
            else
            {
                if (CouldBeInStore)
                {
                    logger.LogWarning("At least one of StoreName ({StoreName}), StoreLocation ({StoreLocation}) or Thumbprint ({Thumbprint}) was specified, but not all of them were. Because of that, we will not be loading the certificate from the certificate store. You may want to check those configuration values.",
                        StoreName, StoreLocation, Thumbprint);
                }

                if (IsInFile)
                {
                    logger.LogInformation("Loading {Kind} certificate from file {FilePath}",
                        logHint, FilePath!);

                    var cert = new X509Certificate2Collection();
                    cert.Import(
                        FilePath!,
                        Password,
                        X509KeyStorageFlags.PersistKeySet);

                    // Prefers the one certificate that has a private key. For example, a PFX with
                    // a keyed leaf plus two intermediates yields the leaf, and the whole
                    // three-item collection becomes the chain. Throws if two certificates have
                    // keys, or if none does and the file holds more than one.
                    var theCert = cert.SingleOrDefault(c => c.HasPrivateKey) ?? cert.Single();
                    if (!AllowInvalid && !theCert.Verify())
                    {
                        throw new InvalidOperationException(logHint + " certificate " + theCert.Thumbprint +
                                                            " is not valid.");
                    }

                    return (theCert, cert);
                }
                else
                {
                    if (CouldBeInFile)
                    {
                        // The password itself is never logged, only a mask showing that it was
                        // set.
                        logger.LogWarning("At least one of FilePath ({FilePath}) and Password ({Password}) was specified, but not both. Because of that, we will not be loading the certificate from file. You may want to check those configuration values.",
                            FilePath, Password == null ? null : "***");
                    }
                }
            }

            // Reached when neither source is complete; any warnings above have already been
            // logged.
            return null;
        }
    }
}
