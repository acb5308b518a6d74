using System;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Core;
using Azure.Core.Pipeline;

namespace WelsaRio.Api.PrintJobStorage
{
    /// <summary>
    /// Builds and sends the GET requests for the two health paths and maps status codes: 200 and
    /// 503 are returned, every other status becomes a RequestFailedException.
    /// </summary>
    internal class HealthRestClient
    {
        private readonly HttpPipeline _pipeline;
        private readonly Uri _endpoint;

        /// <summary>The ClientDiagnostics is used to provide tracing support for the client library.</summary>
        internal ClientDiagnostics ClientDiagnostics { get; }

        /// <summary> Initializes a new instance of HealthRestClient. </summary>
        /// <param name="clientDiagnostics"> The handler for diagnostic messaging in the client. </param>
        /// <param name="pipeline"> The HTTP pipeline for sending and receiving REST requests and responses. </param>
        /// <param name="endpoint"> server parameter. </param>
        public HealthRestClient(ClientDiagnostics clientDiagnostics, HttpPipeline pipeline, Uri endpoint = null)
        {
            ClientDiagnostics = clientDiagnostics ?? throw new ArgumentNullException(nameof(clientDiagnostics));
            _pipeline = pipeline ?? throw new ArgumentNullException(nameof(pipeline));
            // With no endpoint supplied, a fixed default base URI is used in place of null.
            _endpoint = endpoint ?? new Uri("<sdk base url>");
        }

        internal HttpMessage CreateCheckReadinessRequest()
        {
            var message = _pipeline.CreateMessage();
            var request = message.Request;
            request.Method = RequestMethod.Get;
            var uri = new RawRequestUriBuilder();
            uri.Reset(_endpoint);
            // The path is appended without escaping, so the literal slashes stay as path
            // separators.
            uri.AppendPath("/health/readiness", false);
            request.Uri = uri;
            return message;
        }

        /// <summary> The service is running and able to service requests. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public async Task<Response> CheckReadinessAsync(CancellationToken cancellationToken = default)
        {
            // Disposing the message also releases its response, so the caller must finish with the
            // returned Response before it is used elsewhere.
            using var message = CreateCheckReadinessRequest();
            await _pipeline.SendAsync(message, cancellationToken).ConfigureAwait(false);
            switch (message.Response.Status)
            {
                // 503 counts as an expected answer meaning not ready, so callers must check
                // Response.Status rather than rely on the absence of an exception.
                case 200:
                case 503:
                    return message.Response;
                default:
                    // The async factory can read the response body asynchronously to build the
                    // error message.
                    throw await ClientDiagnostics.CreateRequestFailedExceptionAsync(message.Response).ConfigureAwait(false);
            }
        }

        /// <summary> The service is running and able to service requests. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public Response CheckReadiness(CancellationToken cancellationToken = default)
        {
            using var message = CreateCheckReadinessRequest();
            _pipeline.Send(message, cancellationToken);
            switch (message.Response.Status)
            {
                case 200:
                case 503:
                    return message.Response;
                default:
                    // Any status other than 200 or 503, such as 404 or 500, surfaces as an
                    // exception carrying the response details.
                    throw ClientDiagnostics.CreateRequestFailedException(message.Response);
            }
        }

        internal HttpMessage CreateCheckLivenessRequest()
        {
            var message = _pipeline.CreateMessage();
            var request = message.Request;
            request.Method = RequestMethod.Get;
            var uri = new RawRequestUriBuilder();
            uri.Reset(_endpoint);
            uri.AppendPath("/health/liveness", false);
            request.Uri = uri;
            return message;
        }

        /// <summary> The service is running and not in a fatal, non-recoverable state. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public async Task<Response> CheckLivenessAsync(CancellationToken cancellationToken = default)
        {
            using var message = CreateCheckLivenessRequest();
            await _pipeline.SendAsync(message, cancellationToken).ConfigureAwait(false);
            switch (message.Response.Status)
            {
                // As with readiness, 503 is a returned result (not alive), not an error.
                case 200:
                case 503:
                    return message.Response;
                default:
                    throw await ClientDiagnostics.CreateRequestFailedExceptionAsync(message.Response).ConfigureAwait(false);
            }
        }

        /// <summary> The service is running and not in a fatal, non-recoverable state. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public Response CheckLiveness(CancellationToken cancellationToken = default)
        {
            using var message = CreateCheckLivenessRequest();
            _pipeline.Send(message, cancellationToken);
            switch (message.Response.Status)
            {
                case 200:
                case 503:
                    return message.Response;
                default:
                    throw ClientDiagnostics.CreateRequestFailedException(message.Response);
            }
        }
    }
}
