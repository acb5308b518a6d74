/*
 * Contract for the steps of an update package: download a version to a path, extract it, verify
 * its signature against a certificate, and delete it.
 */
using System.Security.Cryptography.X509Certificates;

namespace Spooler.AutoUpdates.Internal
{
    internal interface IPackage
    {
        Task<string> Download(Version version);
        bool Extract(string sourcePath, string targetPath);
        bool VerifySignature(string path, string signature, X509Certificate2 signatureValidationCertificate);
        bool Delete(string path);
    }
}
