/*
 * HTTP handler for the server spooler client that stamps each request with the current activity ID
 * as a correlation header. It can also turn off server certificate checks.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using Microsoft.Extensions.Logging;

namespace Spooler.ReceivingPipeline.Internal.ServerSpooler;

/// <summary>
/// Default Http message handler.
/// </summary>
internal class DefaultServerSpoolerClientHandler : HttpClientHandler
{
    private readonly ILogger<DefaultServerSpoolerClientHandler> logger;

    /// <summary>
    /// Default client handler.
    /// </summary>
    public DefaultServerSpoolerClientHandler(bool disableCertificateValidation, ILogger<DefaultServerSpoolerClientHandler> logger)
    {
        this.logger = logger;

        if (disableCertificateValidation)
        {
            // When the flag is set, the callback accepts any server certificate regardless of
            // policy errors.
            ServerCertificateCustomValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;
        }
    }

    protected override System.Threading.Tasks.Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        System.Threading.CancellationToken cancellationToken)
    {
        try
        {
            // A failure to add the header is only logged as a warning, and the request is still
            // sent without it.
            request.Headers.Add("X-Correlation-Spooler", Trace.CorrelationManager.ActivityId.ToString());
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Could not set the correlation header.");
        }

        return base.SendAsync(request, cancellationToken);
    }
}
