/*
 * Contract for checking a signature string over a stream's content against a certificate.
 */
using System.Security.Cryptography.X509Certificates;

namespace Spooler.AutoUpdates.Internal
{
    internal interface IFileSignatureVerifier
    {
        bool Verify(Stream fileStream, X509Certificate2 certificate, string signature);
    }
}
