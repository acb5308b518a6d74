using System;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Core;
using Azure.Core.Pipeline;

namespace WelsaRio.Api.PrintJobStorage
{
    /// <summary>
    /// Public entry point for the health checks; each call is wrapped in a client diagnostic scope
    /// and then handed to the inner REST client, which does the HTTP work.
    /// </summary>
    public class HealthClient
    {
        private readonly Azure.Core.Pipeline.ClientDiagnostics _clientDiagnostics;
        private readonly Azure.Core.Pipeline.HttpPipeline _pipeline;
        internal HealthRestClient RestClient { get; }

        /// <summary> Initializes a new instance of HealthClient for mocking. </summary>
        protected HealthClient()
        {
        }

        /// <summary> Initializes a new instance of HealthClient. </summary>
        /// <param name="clientDiagnostics"> The handler for diagnostic messaging in the client. </param>
        /// <param name="pipeline"> The HTTP pipeline for sending and receiving REST requests and responses. </param>
        /// <param name="endpoint"> server parameter. </param>
        internal HealthClient(ClientDiagnostics clientDiagnostics, HttpPipeline pipeline, Uri endpoint = null)
        {
            // The REST client validates both diagnostics and pipeline, so a null argument throws
            // here before any field is assigned.
            RestClient = new HealthRestClient(clientDiagnostics, pipeline, endpoint);
            _clientDiagnostics = clientDiagnostics;
            _pipeline = pipeline;
        }

        /// <summary> The service is running and able to service requests. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual async Task<Response> CheckReadinessAsync(CancellationToken cancellationToken = default)
        {
            // The scope name is shared by the sync and async variants, so both show up under one
            // operation name in traces.
            using var scope = _clientDiagnostics.CreateScope("HealthClient.CheckReadiness", DiagnosticScope.ActivityKind.Client);
            scope.Start();
            try
            {
                return await RestClient.CheckReadinessAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Marks the scope as failed before rethrowing, so a non-200/503 status, a
                // transport error or a cancellation is recorded on the trace; the plain throw
                // keeps the original stack.
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> The service is running and able to service requests. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual Response CheckReadiness(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("HealthClient.CheckReadiness", DiagnosticScope.ActivityKind.Client);
            scope.Start();
            try
            {
                return RestClient.CheckReadiness(cancellationToken);
            }
            catch (Exception e)
            {
                // Same failure recording as the async path; disposing the scope on exit ends the
                // activity whether or not it failed.
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> The service is running and not in a fatal, non-recoverable state. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual async Task<Response> CheckLivenessAsync(CancellationToken cancellationToken = default)
        {
            // Liveness uses its own scope name, so readiness and liveness failures can be told
            // apart in traces.
            using var scope = _clientDiagnostics.CreateScope("HealthClient.CheckLiveness", DiagnosticScope.ActivityKind.Client);
            scope.Start();
            try
            {
                return await RestClient.CheckLivenessAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> The service is running and not in a fatal, non-recoverable state. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual Response CheckLiveness(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("HealthClient.CheckLiveness", DiagnosticScope.ActivityKind.Client);
            scope.Start();
            try
            {
                return RestClient.CheckLiveness(cancellationToken);
            }
            catch (Exception e)
            {
                // Records the exception on the scope before it propagates to the caller unchanged.
                scope.Failed(e);
                throw;
            }
        }
    }
}
