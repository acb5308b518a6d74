/*
 * Contract for updating to a target version from an update executable, checked with a package
 * signature and a validation certificate.
 */
using System.Security.Cryptography.X509Certificates;

namespace Spooler.AutoUpdates
{
    public interface ISpoolerUpdater
    {
        Task<bool> Update(Version targetVersion, string updateExecutable, string packageSignature, X509Certificate2 signatureValidationCertificate);
    }
}
