/*
 * Primary HTTP handler for the JobService clients: it adds the current trace activity id to every
 * outgoing request as an X-Correlation-Spooler header and, when told to, accepts any server
 * certificate.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Spooler.JobServiceCommunication
{
    internal class DefaultClientHandler : HttpClientHandler
    {
        private readonly ILogger<DefaultClientHandler> logger;

        public DefaultClientHandler(bool disableCertificateValidation, ILogger<DefaultClientHandler> logger)
        {
            this.logger = logger;
            if (disableCertificateValidation)
            {
                // Returning true for every certificate accepts expired, self-signed or mismatched
                // server certificates; the installer logs a warning when this is on.
                ServerCertificateCustomValidationCallback =
                    (sender, certificate, chain, sslPolicyErrors) => { return true; };
            }
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A failure to add the header is only logged, so the request is still sent, just
            // without the correlation id.
            try
            {
                request.Headers.Add(
                    "X-Correlation-Spooler",
                    System.Diagnostics.Trace.CorrelationManager.ActivityId.ToString());
            }
            catch (Exception e)
            {
                logger.LogWarning(e, "Could not set the correlation header.");
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
