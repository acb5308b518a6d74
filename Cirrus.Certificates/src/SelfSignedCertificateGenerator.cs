/*
 * Creates a self-signed RSA certificate for TLS server use, valid for one year. It returns the
 * certificate with a one-element chain, in the same shape as the configuration loader, so it can
 * be passed straight to the Kestrel HTTPS setup.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Cirrus.Certificates
{
    public static class SelfSignedCertificateGenerator
    {
        private const string ServerAuthenticationEnhancedKeyUsageOid = "1.3.6.1.5.5.7.3.1";
        private const string ServerAuthenticationEnhancedKeyUsageOidFriendlyName= "Server Authentication";
        public static (X509Certificate2 Certificate, X509Certificate2Collection CertificateChain) GenerateCertificate()
        {
            var subject = new X500DistinguishedName("CN=\"Self-signed temporary Server Authentication certificate, change me!\"");

            // The 4096-bit key pair exists only inside this block.
            using (var rsa = RSA.Create(4096))
            {
                var keyUsage = new X509KeyUsageExtension(
                    X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, true);
                
                var enhancedKeyUsage = new X509EnhancedKeyUsageExtension(
                    new OidCollection
                    {
                        new Oid(ServerAuthenticationEnhancedKeyUsageOid, ServerAuthenticationEnhancedKeyUsageOidFriendlyName)
                    }, 
                    true);
                
                // Marks the certificate, in a critical extension, as not a certificate authority
                // and with no path length limit, so it cannot sign other certificates.
                var basicConstraints = new X509BasicConstraintsExtension(
                    false,
                    false,
                    0,
                    true);

                // Signs with SHA-256 and PKCS#1 v1.5 padding.
                var request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                {
                    CertificateExtensions =
                    {
                        basicConstraints,
                        keyUsage,
                        enhancedKeyUsage
                    }
                };
                // Round-tripping through PFX bytes, with no password, gives a certificate whose
                // private key no longer depends on the rsa object disposed at the end of the using
                // block. Validity starts at the current local time.
                var certificate = new X509Certificate2(
                    request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now + TimeSpan.FromDays(365)).Export(X509ContentType.Pfx));
                var certificateChain = new X509Certificate2Collection(certificate);

                return (certificate, certificateChain);
            }
        }
    }
}
