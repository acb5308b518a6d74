using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Core;
using Azure.Core.Pipeline;

namespace WelsaRio.Api.PrintJobStorage
{
    // Data plane generated request handler

    /// <summary>
    /// Requests on one print job's documents: /tenants/{tenantId}/print-jobs/{printJobId}/{data|metadata|preview}.
    /// GET and HEAD succeed on 200, PUT and DELETE on 200, 201 or 204; any other status throws
    /// RequestFailedException.
    /// </summary>
    internal class PrintJobRestClient
    {
        private const string Data = "data";
        private const string Metadata = "metadata";
        private const string Preview = "preview";

        private readonly HttpPipeline _pipeline;
        private readonly string _printJobId;
        private readonly string _tenantId;
        private readonly Uri _endpoint;
        private readonly bool? _syncToRemote;

        /// <summary> The ClientDiagnostics is used to provide tracing support for the client library. </summary>
        internal ClientDiagnostics ClientDiagnostics { get; }

        public PrintJobRestClient(ClientDiagnostics clientDiagnostics, HttpPipeline pipeline, string printJobId, string tenantId, Uri endpoint = null, bool? syncToRemote = null)
        {
            ClientDiagnostics = clientDiagnostics ?? throw new ArgumentNullException(nameof(clientDiagnostics));
            _pipeline = pipeline ?? throw new ArgumentNullException(nameof(pipeline));
            _printJobId = printJobId ?? throw new ArgumentNullException(nameof(printJobId));
            _tenantId = tenantId ?? throw new ArgumentNullException(nameof(tenantId));
            _endpoint = endpoint ?? new Uri("http://localhost:8080");
            _syncToRemote = syncToRemote;
        }

        internal HttpMessage CreateRequest(RequestMethod method, string document, long? length = null, Stream data = null)
        {
            var message = _pipeline.CreateMessage();
            var request = message.Request;
            request.Method = method;
            var uri = new RawRequestUriBuilder();
            uri.Reset(_endpoint);
            uri.AppendPath("/tenants/", false);
            uri.AppendPath(_tenantId, true);
            uri.AppendPath("/print-jobs/", false);
            uri.AppendPath(_printJobId, true);
            uri.AppendPath("/" + document, false);
            if (length != null)
            {
                uri.AppendQuery("length", length.Value.ToString(), true);
            }
            if (method == RequestMethod.Put)
            {
                if (_syncToRemote != null)
                {
                    uri.AppendQuery("syncToRemote", _syncToRemote.Value ? "true" : "false", true);
                }
                if (data != null)
                {
                    request.Headers.Add("Content-Type", "application/octet-stream");
                    request.Content = RequestContent.Create(data);
                }
            }
            request.Uri = uri;
            if (method == RequestMethod.Get)
            {
                // The body is handed to the caller as a live stream.
                message.BufferResponse = false;
                request.Headers.Add("Accept", "application/octet-stream");
            }
            return message;
        }

        private async Task<Response<Stream>> RetrieveAsync(string document, long? length, CancellationToken cancellationToken)
        {
            using var message = CreateRequest(RequestMethod.Get, document, length);
            await _pipeline.SendAsync(message, cancellationToken).ConfigureAwait(false);
            if (message.Response.Status == 200)
            {
                return Response.FromValue(message.ExtractResponseContent(), message.Response);
            }
            throw await ClientDiagnostics.CreateRequestFailedExceptionAsync(message.Response).ConfigureAwait(false);
        }

        private Response<Stream> Retrieve(string document, long? length, CancellationToken cancellationToken)
        {
            using var message = CreateRequest(RequestMethod.Get, document, length);
            _pipeline.Send(message, cancellationToken);
            if (message.Response.Status == 200)
            {
                return Response.FromValue(message.ExtractResponseContent(), message.Response);
            }
            throw ClientDiagnostics.CreateRequestFailedException(message.Response);
        }

        private async Task<Response> SendAsync(RequestMethod method, string document, Stream data, CancellationToken cancellationToken)
        {
            using var message = CreateRequest(method, document, data: data);
            await _pipeline.SendAsync(message, cancellationToken).ConfigureAwait(false);
            if (IsSuccess(method, message.Response.Status))
            {
                return message.Response;
            }
            throw await ClientDiagnostics.CreateRequestFailedExceptionAsync(message.Response).ConfigureAwait(false);
        }

        private Response Send(RequestMethod method, string document, Stream data, CancellationToken cancellationToken)
        {
            using var message = CreateRequest(method, document, data: data);
            _pipeline.Send(message, cancellationToken);
            if (IsSuccess(method, message.Response.Status))
            {
                return message.Response;
            }
            throw ClientDiagnostics.CreateRequestFailedException(message.Response);
        }

        private static bool IsSuccess(RequestMethod method, int status)
            => method == RequestMethod.Head ? status == 200 : status is 200 or 201 or 204;

        public Task<Response<Stream>> RetrieveDataAsync(long? length = null, CancellationToken cancellationToken = default) => RetrieveAsync(Data, length, cancellationToken);
        public Response<Stream> RetrieveData(long? length = null, CancellationToken cancellationToken = default) => Retrieve(Data, length, cancellationToken);
        public Task<Response> UploadDataAsync(Stream data = null, CancellationToken cancellationToken = default) => SendAsync(RequestMethod.Put, Data, data, cancellationToken);
        public Response UploadData(Stream data = null, CancellationToken cancellationToken = default) => Send(RequestMethod.Put, Data, data, cancellationToken);
        public Task<Response> CheckDataAsync(CancellationToken cancellationToken = default) => SendAsync(RequestMethod.Head, Data, null, cancellationToken);
        public Response CheckData(CancellationToken cancellationToken = default) => Send(RequestMethod.Head, Data, null, cancellationToken);
        public Task<Response> DeleteDataAsync(CancellationToken cancellationToken = default) => SendAsync(RequestMethod.Delete, Data, null, cancellationToken);
        public Response DeleteData(CancellationToken cancellationToken = default) => Send(RequestMethod.Delete, Data, null, cancellationToken);

        public Task<Response<Stream>> RetrieveMetadataAsync(CancellationToken cancellationToken = default) => RetrieveAsync(Metadata, null, cancellationToken);
        public Response<Stream> RetrieveMetadata(CancellationToken cancellationToken = default) => Retrieve(Metadata, null, cancellationToken);
        public Task<Response> UploadMetadataAsync(Stream data = null, CancellationToken cancellationToken = default) => SendAsync(RequestMethod.Put, Metadata, data, cancellationToken);
        public Response UploadMetadata(Stream data = null, CancellationToken cancellationToken = default) => Send(RequestMethod.Put, Metadata, data, cancellationToken);
        public Task<Response> CheckMetadataAsync(CancellationToken cancellationToken = default) => SendAsync(RequestMethod.Head, Metadata, null, cancellationToken);
        public Response CheckMetadata(CancellationToken cancellationToken = default) => Send(RequestMethod.Head, Metadata, null, cancellationToken);
        public Task<Response> DeleteMetadataAsync(CancellationToken cancellationToken = default) => SendAsync(RequestMethod.Delete, Metadata, null, cancellationToken);
        public Response DeleteMetadata(CancellationToken cancellationToken = default) => Send(RequestMethod.Delete, Metadata, null, cancellationToken);

        public Task<Response<Stream>> RetrievePreviewAsync(CancellationToken cancellationToken = default) => RetrieveAsync(Preview, null, cancellationToken);
        public Response<Stream> RetrievePreview(CancellationToken cancellationToken = default) => Retrieve(Preview, null, cancellationToken);
        public Task<Response> UploadPreviewAsync(Stream data = null, CancellationToken cancellationToken = default) => SendAsync(RequestMethod.Put, Preview, data, cancellationToken);
        public Response UploadPreview(Stream data = null, CancellationToken cancellationToken = default) => Send(RequestMethod.Put, Preview, data, cancellationToken);
        public Task<Response> CheckPreviewAsync(CancellationToken cancellationToken = default) => SendAsync(RequestMethod.Head, Preview, null, cancellationToken);
        public Response CheckPreview(CancellationToken cancellationToken = default) => Send(RequestMethod.Head, Preview, null, cancellationToken);
        public Task<Response> DeletePreviewAsync(CancellationToken cancellationToken = default) => SendAsync(RequestMethod.Delete, Preview, null, cancellationToken);
        public Response DeletePreview(CancellationToken cancellationToken = default) => Send(RequestMethod.Delete, Preview, null, cancellationToken);
    }
}
