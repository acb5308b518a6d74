/*
 * Turns configuration into Kestrel endpoints. SetupKestrel reads the spooler, job-receiving and
 * HTTP server options and sets the server-wide request body limit. It then adds either the HTTP
 * server endpoint (server mode) or the loopback UI endpoint, followed by the IPP and LPR endpoints
 * when they are enabled. Server mode binds IPP and LPR to every IPv4 address, while other modes
 * bind them to IPv4 and IPv6 loopback only. HTTPS endpoints get their certificate chain from a
 * file, from a certificate store configuration, or from a generated self-signed fallback, and the
 * Listen helpers expand a ListenAddresses set into one Kestrel endpoint per address.
 */
using Cirrus.Certificates.Extensions;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Spooler.JobReception.Lpr;
using Spooler.Options;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Spooler.Host
{
    public static class KestrelServerOptionsExtensions
    {
        /// <summary>
        /// Runs inside Kestrel configuration, so ApplicationServices must already provide
        /// IConfiguration. The options are read fresh on each call. Exactly one of the HTTP-server
        /// or UI branches runs, then IPP and LPR are each added only when their flag is set.
        /// </summary>
        public static void SetupKestrel(this KestrelServerOptions kestrelServerOptions, ILogger logger)
        {
            var configuration = kestrelServerOptions.ApplicationServices.GetRequiredService<Microsoft.Extensions.Configuration.IConfiguration>();
            var spoolerOptions = configuration.GetOrDefault<SpoolerOptions>();
            var jobReceivingOptions = configuration.GetOrDefault<JobReceivingOptions>();
            var httpServerOptions = configuration.GetOrDefault<HttpServerOptions>();

            // Limits belong to the whole server, so this body size cap also covers the UI and IPP
            // endpoints, not just the HTTP server endpoint.
            kestrelServerOptions.Limits.MaxRequestBodySize = httpServerOptions.MaxRequestBodySize;

            if (spoolerOptions.Mode.IsServer())
            {
                SetupKestrelForHttpServer(kestrelServerOptions, httpServerOptions, logger);
            }
            else
            {
                SetupKestrelForUiHosting(kestrelServerOptions, spoolerOptions, logger);
            }

            if (jobReceivingOptions.IppReceivingEnabled)
            {
                SetupKestrelForIppReceiving(
                    kestrelServerOptions,
                    spoolerOptions,
                    jobReceivingOptions,
                    httpServerOptions,
                    logger);
            }

            if (jobReceivingOptions.LprReceivingEnabled)
            {
                SetupKestrelForLprReceiving(
                    kestrelServerOptions,
                    jobReceivingOptions,
                    spoolerOptions,
                    logger);
            }
        }

        private static void SetupKestrelForIppReceiving(
            this KestrelServerOptions kestrelServerOptions,
            SpoolerOptions spoolerOptions,
            JobReceivingOptions jobReceivingOptions,
            HttpServerOptions httpServerOptions,
            ILogger logger)
        {
            var port = jobReceivingOptions.IppPort;

            var listenAddresses = spoolerOptions.Mode.IsServer()
                                      ? new ListenAddresses(System.Net.IPAddress.Any)
                                      : new ListenAddresses(System.Net.IPAddress.Loopback, System.Net.IPAddress.IPv6Loopback);

            logger.LogInformation("Initializing IPP on {@Endpoints}", new { Addresses = listenAddresses.ToString(), Port = port });

            // Client mode always listens with plain HTTP and never looks at UseIpps; only the
            // non-client branch decides between IPPS and HTTP.
            if (SpoolerModeExtensions.IsClient(spoolerOptions.Mode))
            {
                kestrelServerOptions.Listen(listenAddresses, port);                
            }
            else
            {
                if (jobReceivingOptions.UseIpps)
                {
                    logger.LogInformation("Setting up HTTPS server for IPP receiving");
                    kestrelServerOptions.Listen(
                        listenAddresses,
                        port,
                        listenOptions =>
                            {
                                // Kestrel runs this delegate once for each address the Listen
                                // helper passes, so the certificate is resolved per endpoint; with
                                // the single server-mode address that is once.
                                var serverCertificateChain = RetrieveIppServerCertificate(jobReceivingOptions, httpServerOptions, logger);
                                listenOptions.UseHttpsWithCertChain(serverCertificateChain, logger);
                            });
                }
                else
                {
                    logger.LogInformation("Setting up HTTP server for IPP receiving");
                    kestrelServerOptions.Listen(listenAddresses, port);
                }
            }
        }

        /// <summary>
        /// Sources are tried in order: a file that exists at CertificatePath, loaded with
        /// CertificatePassword and returned as a one-element chain; then the store-based
        /// CertificateOptions of the HTTP server settings; then the self-signed fallback. A
        /// configured path whose file does not exist silently falls through to the next source.
        /// </summary>
        private static (X509Certificate2, X509Certificate2Collection)? RetrieveIppServerCertificate(JobReceivingOptions jobReceivingOptions, HttpServerOptions httpServerOptions, ILogger logger)
        {
            if (System.IO.File.Exists(jobReceivingOptions.CertificatePath))
            {
                logger.LogInformation("Loading certificate located at {CertificatePath} using JobReceivingOptions.", jobReceivingOptions.CertificatePath);
                var x509Certificate2 = new X509Certificate2(jobReceivingOptions.CertificatePath, jobReceivingOptions.CertificatePassword);
                return (x509Certificate2, new X509Certificate2Collection(x509Certificate2));
            }

            if (httpServerOptions.CertificateOptions != null)
            {
                logger.LogInformation("Loading certificate with thumbprint {CertificateThumbprint} from store {StoreName}", httpServerOptions.CertificateOptions.Thumbprint, httpServerOptions.CertificateOptions.StoreName);
                return httpServerOptions.CertificateOptions.ToCertificates(logger, "TLS");
            }
            else
            {
                return GenerateFallbackCertificates(logger);
            }
        }

        private static void SetupKestrelForHttpServer(
            this KestrelServerOptions kestrelServerOptions,
            HttpServerOptions httpServerOptions,
            ILogger logger)
        {
            System.Net.IPAddress ipAddress;
            if (!System.Net.IPAddress.TryParse(httpServerOptions.Host, out var parsedIpAddress))
            {
                ipAddress = System.Net.IPAddress.Loopback;
            }
            else
            {
                if (parsedIpAddress != null && System.Net.IPAddress.IsLoopback(parsedIpAddress))
                {
                    ipAddress = parsedIpAddress;
                }
                else
                {
                    ipAddress = System.Net.IPAddress.Any;
                }
            }

            kestrelServerOptions.Listen(
                ipAddress,
                httpServerOptions.Port,
                listenOptions => 
                    {
                        // The endpoint itself is always created; the scheme only decides whether
                        // TLS is added. ToLower makes the check case-insensitive, so "HTTPS"
                        // enables TLS as well.
                        if (httpServerOptions.Scheme.ToLower() != "https")
                        {
                            return;
                        }
                        
                        logger.LogInformation("Initializing HTTPS on {@Endpoint}", new { Ipv4 = ipAddress.ToString(), Port = httpServerOptions.Port });

                        // Unlike the IPP path, no certificate file is tried here: only the store
                        // configuration, or the self-signed fallback when CertificateOptions is
                        // null.
                        var serverCertificateChain = httpServerOptions.CertificateOptions?.ToCertificates(logger, "TLS") ?? GenerateFallbackCertificates(logger);
                        listenOptions.UseHttpsWithCertChain(serverCertificateChain, logger);
                    });
        }

        private static void SetupKestrelForLprReceiving(
            this KestrelServerOptions kestrelServerOptions,
            JobReceivingOptions jobReceivingOptions,
            SpoolerOptions spoolerOptions,
            ILogger logger)
        {
            var lprPort = jobReceivingOptions.SQLPRPrt;

            // Same address rule as IPP: every IPv4 address in server mode, IPv4 and IPv6 loopback
            // otherwise.
            var listenAddresses = spoolerOptions.Mode.IsServer() ? new ListenAddresses(System.Net.IPAddress.Any) : new ListenAddresses(System.Net.IPAddress.Loopback, System.Net.IPAddress.IPv6Loopback);
            
            logger.LogInformation("Starting Line Printer Daemon server on address {LprAddress} and port {LprPort}", listenAddresses.ToString(), lprPort);

            // Connections on these endpoints go to LprConnectionHandler instead of the HTTP
            // pipeline, and no TLS is configured for them.
            kestrelServerOptions.Listen(
                listenAddresses,
                lprPort,
                builder => builder.UseConnectionHandler<LprConnectionHandler>());
        }

        private static void SetupKestrelForUiHosting(
            this KestrelServerOptions kestrelServerOptions,
            SpoolerOptions spoolerOptions,
            ILogger logger)
        {
            // The UI is only ever bound to loopback, so only the local machine can reach it; when
            // it is disabled, the log line is the only trace of the port it would use.
            var listenAddresses = new ListenAddresses(System.Net.IPAddress.Loopback, System.Net.IPAddress.IPv6Loopback);

            if (spoolerOptions.HostUserInterface)
            {
                kestrelServerOptions.Listen(listenAddresses, spoolerOptions.UserInterfacePort);

                logger.LogInformation("Initializing hosting UI on {@Endpoint}", new { Addresses = listenAddresses.ToString(), Port = spoolerOptions.UserInterfacePort });
            }
            else
            {
                logger.LogInformation("UI will not be hosted on {@Endpoint} as it was disabled by configuration", new { Addresses = listenAddresses.ToString(), Port = spoolerOptions.UserInterfacePort });
            }
        }

        /// <summary>
        /// Reached only when neither a certificate file nor a store configuration supplies a
        /// certificate; it logs the warning and delegates to the library generator.
        /// </summary>
        private static (X509Certificate2, X509Certificate2Collection) GenerateFallbackCertificates(ILogger logger)
        {
            logger.LogWarning("No valid certificate configuration was found. Store Name and Store Location or File Path and Password should be set. Spooler Service will now use a temporary self-signed certificate that is most definitely not intended for production use!");
            var generatedCertificateChain = Cirrus.Certificates.SelfSignedCertificateGenerator.GenerateCertificate();
            return generatedCertificateChain;
        }

        public static void Listen(this KestrelServerOptions options, ListenAddresses addresses, int port)
        {
            foreach (var address in addresses.Addresses)
            {
                options.Listen(address, port);
            }
        }

        /// <summary>
        /// Same expansion, passing the same configure delegate to every endpoint so each gets
        /// identical TLS or handler setup.
        /// </summary>
        public static void Listen(
            this KestrelServerOptions options,
            ListenAddresses addresses,
            int port,
            Action<ListenOptions> configure)
        {
            foreach (var address in addresses.Addresses)
            {
                options.Listen(address, port, configure);
            }
        }
    }

    public record ListenAddresses(params System.Net.IPAddress[] Addresses)
    {
        override public string ToString() => string.Join(", ", Addresses.Select(a => a.ToString()));
    }
}
