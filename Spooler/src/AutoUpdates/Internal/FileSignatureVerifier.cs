/*
 * Checks a detached base64 signature over a stream against a certificate's public key. The hash
 * algorithm comes from the certificate's own signature-algorithm identifier, which must match one
 * of six RSA or ECDSA constants. The key type then decides whether RSA verification with PKCS#1
 * padding or ECDSA verification runs. Null or empty arguments throw; an unsupported algorithm,
 * undecodable text or a mismatch gives false.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;

namespace Spooler.AutoUpdates.Internal
{
    internal class FileSignatureVerifier : IFileSignatureVerifier
    {
        /// <summary>
        /// Object identifiers compared with the certificate's SignatureAlgorithm value; they drive
        /// both the hash choice and the algorithm checks in VerifySignature.
        /// </summary>
        private const string Sha256WithRsa = "1.2.840.113549.1.1.11";
        private const string Sha384WithRsa = "1.2.840.113549.1.1.12";
        private const string Sha512WithRsa = "1.2.840.113549.1.1.13";

        private const string Sha256WithEcdsa = "1.2.840.10045.4.3.2";
        private const string Sha384WithEcdsa = "1.2.840.10045.4.3.3";
        private const string Sha512WithEcdsa = "1.2.840.10045.4.3.4";

        private readonly ILogger<FileSignatureVerifier> logger;

        public FileSignatureVerifier(ILogger<FileSignatureVerifier> logger)
        {
            this.logger = logger;
        }

        public bool Verify(Stream fileStream, X509Certificate2 certificate, string signature)
        {
            if (fileStream == null)
            {
                throw new ArgumentNullException(nameof(fileStream), "File stream is null.");
            }

            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate), "Certificate is null.");
            }

            if (string.IsNullOrEmpty(signature))
            {
                throw new ArgumentException("Signature is null or empty.", nameof(signature));
            }

            // A null result means the certificate's identifier matches none of the six constants,
            // and verification stops with false.
            var hashingAlgorithmName = RetrieveSignatureHashingAlgorithmName(certificate);
            if (hashingAlgorithmName == null)
            {
                logger.LogError("Unsupported hashing algorithm in signature algorithm {SignatureAlgorithm}.",
                    certificate.SignatureAlgorithm.FriendlyName);
                return false;
            }

            logger.LogTrace("Signature algorithm {SignatureAlgorithm} will be used for verification.",
                certificate.SignatureAlgorithm.FriendlyName);
            byte[] convertedSignature;
            // Base64 decoding throws a FormatException on malformed text; catching it means a bad
            // signature string only fails verification.
            try
            {
                convertedSignature = Convert.FromBase64String(signature);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Could not decode signature.");
                return false;
            }

            return VerifySignature(fileStream, certificate, convertedSignature, hashingAlgorithmName.Value);
        }

        /// <summary>
        /// Tries the RSA key first and asks for an ECDSA key only when the certificate has none;
        /// with neither key the result stays false. Either branch reads the stream from its current
        /// position to its end.
        /// </summary>
        private static bool VerifySignature(Stream fileStream, X509Certificate2 certificate, byte[] convertedSignature,
            HashAlgorithmName hashingAlgorithmName)
        {
            var wasSignatureValid = false;
            using var rsaPublicKey = certificate.GetRSAPublicKey();
            using var ecdsaPublicKey = rsaPublicKey == null ? certificate.GetECDsaPublicKey() : null;
            if ((IsRsaSignatureAlgorithm(certificate) || IsECDsaSignatureAlgorithm(certificate)) && rsaPublicKey != null)
            {
                // RSA signatures are checked with PKCS#1 v1.5 padding only, so a PSS-padded
                // signature does not verify here.
                wasSignatureValid = rsaPublicKey.VerifyData(fileStream, convertedSignature, hashingAlgorithmName,
                    RSASignaturePadding.Pkcs1);
            }
            else if ((IsRsaSignatureAlgorithm(certificate) || IsECDsaSignatureAlgorithm(certificate)) && ecdsaPublicKey != null)
            {
                wasSignatureValid = ecdsaPublicKey.VerifyData(fileStream, convertedSignature, hashingAlgorithmName);
            }

            return wasSignatureValid;
        }

        private static bool IsRsaSignatureAlgorithm(X509Certificate2 certificate)
        {
            var rsaValue = certificate.SignatureAlgorithm.Value!;
            if (rsaValue == Sha256WithRsa ||
                rsaValue == Sha384WithRsa ||
                rsaValue == Sha512WithRsa)
            {
                return true;
            }

            return false;
        }

        private static bool IsECDsaSignatureAlgorithm(X509Certificate2 certificate)
        {
            var ecdsaValue = certificate.SignatureAlgorithm.Value!;
            if (ecdsaValue == Sha256WithEcdsa ||
                ecdsaValue == Sha384WithEcdsa ||
                ecdsaValue == Sha512WithEcdsa)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For example, Sha384WithEcdsa yields SHA384, the same as Sha384WithRsa; the hash follows
        /// the certificate's signature algorithm, not a separate setting.
        /// </summary>
        private static HashAlgorithmName? RetrieveSignatureHashingAlgorithmName(X509Certificate2 certificate)
        {
            return certificate.SignatureAlgorithm.Value switch
            {
                Sha256WithRsa => HashAlgorithmName.SHA256,
                Sha256WithEcdsa => HashAlgorithmName.SHA256,

                Sha384WithRsa => HashAlgorithmName.SHA384,
                Sha384WithEcdsa => HashAlgorithmName.SHA384,

                Sha512WithRsa => HashAlgorithmName.SHA512,
                Sha512WithEcdsa => HashAlgorithmName.SHA512,

                _ => null
            };
        }
    }
}
