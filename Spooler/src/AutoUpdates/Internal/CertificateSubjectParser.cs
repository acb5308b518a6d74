/*
 * Declares the certificate subject attributes that can be asked for, and a Try-pattern parser that
 * returns all values of one attribute.
 */
using System.Security.Cryptography.X509Certificates;

namespace Spooler.AutoUpdates.Internal
{
    internal enum CertificateAttribute
    {
        Country,
        CommonName
    }
    
    internal interface ICertificateSubjectParser
    {
        bool TryParse(X509Certificate2 certificate, CertificateAttribute attribute, out IEnumerable<string>? attributeValues);
    }
}
