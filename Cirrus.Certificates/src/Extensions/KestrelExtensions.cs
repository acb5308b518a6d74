/*
 * Configures a Kestrel listen endpoint for HTTPS with a certificate and chain produced elsewhere,
 * such as by CertificateConfigurationRecord.ToCertificates or the self-signed generator. A null
 * pair is treated as a fatal configuration error. The certificate and chain are captured by the
 * handshake callbacks, and the chosen certificate is logged.
 */
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.Logging;

namespace Cirrus.Certificates.Extensions
{
    public static class KestrelExtensions
    {
        public static void UseHttpsWithCertChain(
            this ListenOptions listenOptions,
            (X509Certificate2 Certificate, X509Certificate2Collection CertificateChain)? certificates,
            ILogger logger)
        {
            X509Certificate2Collection certChain;
            X509Certificate2 certificate;

            // Deconstructs the nullable tuple; a null value falls to the error branch.
            if (certificates is {Certificate: var cert, CertificateChain: var chain})
            {
                certChain = chain;
                certificate = cert;
            }
            else
            {
                logger.LogError("No valid certificate configuration is found.");
                throw new InvalidOperationException(
                    $"No valid certificate configuration is found. Store Name and Store Location or File Path and Password is required.");
            }

            // Each TLS handshake builds a fresh certificate context from the captured certificate
            // and chain. Passing true for offline keeps chain building from fetching anything over
            // the network.
            listenOptions.UseHttps(new TlsHandshakeCallbackOptions()
            {
                OnConnection = (c) =>
                {
                    //don't need to wait.
                    return ValueTask.FromResult(new SslServerAuthenticationOptions()
                    {
                        ServerCertificateContext = SslStreamCertificateContext.Create(certificate, certChain, true)
                    });
                }
            });
            
            // This selector returns the same leaf certificate for every connection, whatever host
            // name the client requests.
            listenOptions.UseHttps(new HttpsConnectionAdapterOptions()
            {
                ServerCertificateSelector = (c, id) => certificate
            });
            // The @ prefix asks the logger to destructure the thumbprint and subject pairs of the
            // chain.
            logger.LogInformation("Using certificate with thumbprint {thumbprint}, subject {subject}, with other certs {@otherCertificates}", 
                certificate.Thumbprint,
                certificate.SubjectName.Name,
                certChain.Select(c => (c.Thumbprint, c.Subject)));
        }
    }
}
