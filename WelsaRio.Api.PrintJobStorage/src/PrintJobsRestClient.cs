using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Core;
using Azure.Core.Pipeline;
using WelsaRio.Api.PrintJobStorage.Models;

namespace WelsaRio.Api.PrintJobStorage
{
    // Data plane generated request handler

    internal class PrintJobsRestClient
    {
        private readonly HttpPipeline _pipeline;
        private readonly string _tenantId;
        private readonly Uri _endpoint;

        /// <summary> The ClientDiagnostics is used to provide tracing support for the client library. </summary>
        internal ClientDiagnostics ClientDiagnostics { get; }

        /// <summary> Initializes a new instance of PrintJobsRestClient. </summary>
        /// <param name="clientDiagnostics"> The handler for diagnostic messaging in the client. </param>
        /// <param name="pipeline"> The HTTP pipeline for sending and receiving REST requests and responses. </param>
        /// <param name="tenantId"> The tenant ID that identifies the tenant in the Print Storage. Used to separate the data between different tenants. </param>
        /// <param name="endpoint"> Print Storage service endpoint. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="clientDiagnostics"/> or <paramref name="pipeline"/> is null. </exception>
        public PrintJobsRestClient(ClientDiagnostics clientDiagnostics, HttpPipeline pipeline, string tenantId, Uri endpoint = null)
        {
            // Each dependency is checked here rather than at first use, so a misbuilt client fails
            // at construction.
            ClientDiagnostics = clientDiagnostics ?? throw new ArgumentNullException(nameof(clientDiagnostics));
            _pipeline = pipeline ?? throw new ArgumentNullException(nameof(pipeline));
            // A null tenant ID is rejected because it forms a path segment of every request.
            _tenantId = tenantId ?? throw new ArgumentNullException(nameof(tenantId));
            // Without an endpoint every request goes to localhost port 8080.
            _endpoint = endpoint ?? new Uri("http://localhost:8080");
        }

        /// <summary>
        /// Builds the request without sending it; the caller owns the returned message and must
        /// dispose it.
        /// </summary>
        internal HttpMessage CreateGetIdsRequest()
        {
            var message = _pipeline.CreateMessage();
            var request = message.Request;
            request.Method = RequestMethod.Get;
            var uri = new RawRequestUriBuilder();
            uri.Reset(_endpoint);
            // The literal separators are appended unescaped, while the tenant ID is escaped so a
            // slash or other reserved character in it cannot change the path.
            uri.AppendPath("/tenants/", false);
            uri.AppendPath(_tenantId, true);
            uri.AppendPath("/print-jobs/ids", false);
            request.Uri = uri;
            // Only JSON is requested because the success path parses the body with JsonDocument.
            request.Headers.Add("Accept", "application/json");
            return message;
        }

        /// <summary> Get the IDs of all PrintJobs in Azure storage. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        public async Task<Response<IReadOnlyList<Guid>>> GetIdsAsync(CancellationToken cancellationToken = default)
        {
            using var message = CreateGetIdsRequest();
            await _pipeline.SendAsync(message, cancellationToken).ConfigureAwait(false);
            // Only 200 counts as success; any other status, including other 2xx codes, ends in the
            // throw below.
            if (message.Response.Status == 200)
            {
                // The default JsonDocumentOptions are passed so the cancellation token can be
                // given as the third argument.
                using var document = await JsonDocument.ParseAsync(message.Response.ContentStream, default, cancellationToken).ConfigureAwait(false);
                List<Guid> value = new List<Guid>();
                // The body must be a JSON array of GUID strings; a non-array root or an item that
                // is not a valid GUID throws instead of being skipped. An empty array yields an
                // empty list.
                foreach (var item in document.RootElement.EnumerateArray())
                {
                    value.Add(item.GetGuid());
                }
                return Response.FromValue<IReadOnlyList<Guid>>(value, message.Response);
            }
            // The exception is built from the response, so its status and content reach the
            // caller.
            throw await ClientDiagnostics.CreateRequestFailedExceptionAsync(message.Response).ConfigureAwait(false);
        }

        /// <summary> Get the IDs of all PrintJobs in Azure storage. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        public Response<IReadOnlyList<Guid>> GetIds(CancellationToken cancellationToken = default)
        {
            using var message = CreateGetIdsRequest();
            _pipeline.Send(message, cancellationToken);
            if (message.Response.Status == 200)
            {
                // Unlike the async path, the synchronous parse takes no cancellation token, so
                // cancellation is honored only during the send.
                using var document = JsonDocument.Parse(message.Response.ContentStream);
                List<Guid> value = new List<Guid>();
                foreach (var item in document.RootElement.EnumerateArray())
                {
                    value.Add(item.GetGuid());
                }
                return Response.FromValue<IReadOnlyList<Guid>>(value, message.Response);
            }
            throw ClientDiagnostics.CreateRequestFailedException(message.Response);
        }

        /// <summary>
        /// Uses the same path as the GET request; the POST method and the JSON body are what make
        /// it a filter query.
        /// </summary>
        internal HttpMessage CreateGetFilteredIdsRequest(JobIdsFilter body)
        {
            var message = _pipeline.CreateMessage();
            var request = message.Request;
            request.Method = RequestMethod.Post;
            var uri = new RawRequestUriBuilder();
            uri.Reset(_endpoint);
            uri.AppendPath("/tenants/", false);
            uri.AppendPath(_tenantId, true);
            uri.AppendPath("/print-jobs/ids", false);
            request.Uri = uri;
            request.Headers.Add("Accept", "application/json");
            // The content type must match the JSON written by Utf8JsonRequestContent below.
            request.Headers.Add("Content-Type", "application/json");
            var content = new Utf8JsonRequestContent();
            // Serialization goes through JobIdsFilter's IUtf8JsonSerializable.Write, producing an
            // object with one printJobIds array.
            content.JsonWriter.WriteObjectValue(body);
            request.Content = content;
            return message;
        }

        /// <summary> Get the filtered PrintJob IDs. </summary>
        /// <param name="body"> The content to filter the PrintJob ids by. </param>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="body"/> is null. </exception>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        public async Task<Response<IReadOnlyList<Guid>>> GetFilteredIdsAsync(JobIdsFilter body, CancellationToken cancellationToken = default)
        {
            // Checked before building the message so a null body never reaches serialization.
            if (body == null)
            {
                throw new ArgumentNullException(nameof(body));
            }

            using var message = CreateGetFilteredIdsRequest(body);
            await _pipeline.SendAsync(message, cancellationToken).ConfigureAwait(false);
            if (message.Response.Status == 200)
            {
                using var document = await JsonDocument.ParseAsync(message.Response.ContentStream, default, cancellationToken).ConfigureAwait(false);
                List<Guid> value = new List<Guid>();
                foreach (var item in document.RootElement.EnumerateArray())
                {
                    value.Add(item.GetGuid());
                }
                return Response.FromValue<IReadOnlyList<Guid>>(value, message.Response);
            }
            throw await ClientDiagnostics.CreateRequestFailedExceptionAsync(message.Response).ConfigureAwait(false);
        }

        /// <summary> Get the filtered PrintJob IDs. </summary>
        /// <param name="body"> The content to filter the PrintJob ids by. </param>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="body"/> is null. </exception>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        public Response<IReadOnlyList<Guid>> GetFilteredIds(JobIdsFilter body, CancellationToken cancellationToken = default)
        {
            // Same guard as the async overload.
            if (body == null)
            {
                throw new ArgumentNullException(nameof(body));
            }

            using var message = CreateGetFilteredIdsRequest(body);
            _pipeline.Send(message, cancellationToken);
            if (message.Response.Status == 200)
            {
                // No cancellation token here; once the response arrives, parsing runs to the end.
                using var document = JsonDocument.Parse(message.Response.ContentStream);
                List<Guid> value = new List<Guid>();
                foreach (var item in document.RootElement.EnumerateArray())
                {
                    value.Add(item.GetGuid());
                }
                return Response.FromValue<IReadOnlyList<Guid>>(value, message.Response);
            }
            throw ClientDiagnostics.CreateRequestFailedException(message.Response);
        }
    }
}
