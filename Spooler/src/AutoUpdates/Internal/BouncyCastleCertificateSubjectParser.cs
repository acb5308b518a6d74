/*
 * Reads the values of one subject attribute from an X.509 certificate by converting it to a
 * BouncyCastle certificate and looking up the attribute's object identifier in the subject name.
 * Failures are logged and reported as a false return rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Spooler.AutoUpdates.Internal
{
    internal class BouncyCastleCertificateSubjectParser : ICertificateSubjectParser
    {
        /// <summary>
        /// Only Country and CommonName are mapped; asking for any other attribute makes the
        /// dictionary lookup throw inside TryParse, which then returns false with an empty list.
        /// </summary>
        private readonly IImmutableDictionary<CertificateAttribute, DerObjectIdentifier> attributeMapping;
        private readonly ILogger<BouncyCastleCertificateSubjectParser> logger;

        public BouncyCastleCertificateSubjectParser(ILogger<BouncyCastleCertificateSubjectParser> logger)
        {
            this.logger = logger;
            var builder = ImmutableDictionary.CreateBuilder<CertificateAttribute, DerObjectIdentifier>();
            builder.Add(CertificateAttribute.Country, X509Name.C);
            builder.Add(CertificateAttribute.CommonName, X509Name.CN);
            attributeMapping = builder.ToImmutable();
        }

        public bool TryParse(X509Certificate2 certificate, CertificateAttribute attribute,
            out IEnumerable<string> attributeValues)
        {
            try
            {
                var bouncyCertificate = DotNetUtilities.FromX509Certificate(certificate);
                // A subject can carry several values for one attribute, so all of them are
                // returned in order; Cast is deferred and converts the values only when the caller
                // enumerates the result.
                attributeValues = bouncyCertificate.SubjectDN
                    .GetValueList(attributeMapping[attribute])
                    .Cast<string>();

                return true;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Certificate attribute {CertificateAttribute} could not be parsed.",
                    attribute.ToString());
                attributeValues = new List<string>();
                return false;
            }
        }
    }
}
