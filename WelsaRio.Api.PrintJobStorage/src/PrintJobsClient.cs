using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Core;
using Azure.Core.Pipeline;
using WelsaRio.Api.PrintJobStorage.Models;

namespace WelsaRio.Api.PrintJobStorage
{
    // Data plane generated apis

    public class PrintJobsClient
    {
        /// <summary>
        /// Kept alongside RestClient but not read by any method of this class.
        /// </summary>
        private readonly HttpPipeline _pipeline;
        private readonly ClientDiagnostics _clientDiagnostics;

        /// <summary>
        /// Internal so that only code in this assembly can reach the raw request layer; every
        /// public method here routes through it.
        /// </summary>
        internal PrintJobsRestClient RestClient { get; }

        /// <summary> Initializes a new instance of PrintJobsClient for mocking. </summary>
        protected PrintJobsClient()
        {
        }

        /// <summary> Initializes a new instance of PrintJobsClient. </summary>
        /// <param name="clientDiagnostics"> The handler for diagnostic messaging in the client. </param>
        /// <param name="pipeline"> The HTTP pipeline for sending and receiving REST requests and responses. </param>
        /// <param name="tenantId"> The tenant ID that identifies the tenant in the Print Storage. Used to separate the data between different tenants. </param>
        /// <param name="endpoint"> Print Storage service endpoint. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="endpoint"/>, <paramref name="clientDiagnostics"/>, or <paramref name="pipeline"/> is null. </exception>
        internal PrintJobsClient(ClientDiagnostics clientDiagnostics, HttpPipeline pipeline, string tenantId, Uri endpoint = null)
        {
            // Construction is delegated first, so a null pipeline, diagnostics or tenant ID throws
            // from the rest client before any field here is set.
            RestClient = new PrintJobsRestClient(clientDiagnostics, pipeline, tenantId, endpoint);
            _clientDiagnostics = clientDiagnostics;
            _pipeline = pipeline;
        }

        /// <summary> Gets all existing PrintJob IDs. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        public async virtual Task<Response<IReadOnlyList<Guid>>> GetIdsAsync(CancellationToken cancellationToken = default)
        {
            // The scope name is shared by the async and sync overloads so traces group both under
            // one operation.
            using var scope = _clientDiagnostics.CreateScope("PrintJobsClient.GetIds", DiagnosticScope.ActivityKind.Client);
            scope.Start();
            try
            {
                // ConfigureAwait(false) avoids resuming on the caller's synchronization context,
                // since nothing after the await needs it.
                return await RestClient.GetIdsAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Any exception, including RequestFailedException for a non-200 status and parse
                // errors, marks the scope failed before it is rethrown unchanged.
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Gets all existing PrintJob IDs. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        public virtual Response<IReadOnlyList<Guid>> GetIds(CancellationToken cancellationToken = default)
        {
            // Mirrors the async overload step for step; keep the two in line when changing either.
            using var scope = _clientDiagnostics.CreateScope("PrintJobsClient.GetIds", DiagnosticScope.ActivityKind.Client);
            scope.Start();
            try
            {
                return RestClient.GetIds(cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Get the filtered PrintJob IDs. </summary>
        /// <param name="body"> The content to filter the PrintJob ids by. </param>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="body"/> is null. </exception>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        public async virtual Task<Response<IReadOnlyList<Guid>>> GetFilteredIdsAsync(JobIdsFilter body, CancellationToken cancellationToken = default)
        {
            // A null body still opens and starts the scope, because the null check happens inside
            // the rest client, so the ArgumentNullException is recorded as a failure.
            using var scope = _clientDiagnostics.CreateScope("PrintJobsClient.GetFilteredIds", DiagnosticScope.ActivityKind.Client);
            scope.Start();
            try
            {
                return await RestClient.GetFilteredIdsAsync(body, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Get the filtered PrintJob IDs. </summary>
        /// <param name="body"> The content to filter the PrintJob ids by. </param>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="body"/> is null. </exception>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        public virtual Response<IReadOnlyList<Guid>> GetFilteredIds(JobIdsFilter body, CancellationToken cancellationToken = default)
        {
            // Same scope name as the async overload, so both report as one operation.
            using var scope = _clientDiagnostics.CreateScope("PrintJobsClient.GetFilteredIds", DiagnosticScope.ActivityKind.Client);
            scope.Start();
            try
            {
                return RestClient.GetFilteredIds(body, cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }
    }
}
