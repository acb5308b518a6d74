using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Core;
using Azure.Core.Pipeline;

namespace WelsaRio.Api.PrintJobStorage
{
    // Data plane generated sub-client.
    /// <summary> The PrintJob service client. </summary>
    public class PrintJobClient
    {
        /// <summary>
        /// Only the constructor that takes diagnostics sets these fields. An instance made with the
        /// protected constructor leaves them null, so a mock must override every virtual method it
        /// calls.
        /// </summary>
        private readonly ClientDiagnostics _clientDiagnostics;
        private readonly HttpPipeline _pipeline;

        /// <summary>
        /// All public methods delegate to this client and add only the tracing scope, so request
        /// building and response handling belong there, not here.
        /// </summary>
        internal PrintJobRestClient RestClient { get; }
        /// <summary> Initializes a new instance of PrintJobClient for mocking. </summary>
        protected PrintJobClient()
        {
        }
        /// <summary> Initializes a new instance of PrintJobClient. </summary>
        /// <param name="clientDiagnostics"> The handler for diagnostic messaging in the client. </param>
        /// <param name="pipeline"> The HTTP pipeline for sending and receiving REST requests and responses. </param>
        /// <param name="printJobId"> printJobId. </param>
        /// <param name="tenantId"> tenantId. </param>
        /// <param name="endpoint"> Service host. </param>
        /// <param name="syncToRemote"> syncToRemote. </param>
        internal PrintJobClient(ClientDiagnostics clientDiagnostics, HttpPipeline pipeline, string printJobId, string tenantId, Uri endpoint = null, bool? syncToRemote = null)
        {
            // Every request from this client targets the one print job and tenant fixed here, so a
            // different job or tenant needs a new client. A null endpoint or syncToRemote is
            // passed through unchanged for the REST client to handle.
            RestClient = new PrintJobRestClient(clientDiagnostics, pipeline, printJobId, tenantId, endpoint, syncToRemote);
            _clientDiagnostics = clientDiagnostics;
            _pipeline = pipeline;
        }
        /// <summary> Download a datastream of print jobs document. </summary>
        /// <param name="length"> Content length of the body in bytes. </param>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual async Task<Response<Stream>> RetrieveDataAsync(long? length = null, CancellationToken cancellationToken = default)
        {
            // The sync and async variants use the same scope name, so traces group both under one
            // operation. Keep the names identical if either one is renamed.
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.RetrieveData");
            // Start is called before the try block, so only failures of the request itself are
            // recorded on the scope.
            scope.Start();
            try
            {
                // ConfigureAwait(false) avoids resuming on the caller's synchronization context.
                // Without it, a caller that blocks on this task from such a context could
                // deadlock.
                return await RestClient.RetrieveDataAsync(length, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // The exception is recorded on the scope before it leaves the method. The using
                // declaration then disposes the scope on the way out and closes the span as
                // failed.
                scope.Failed(e);
                // A bare throw rethrows the same exception with its stack trace intact, so callers
                // see the REST client's failure unchanged.
                throw;
            }
        }

        /// <summary> Download a datastream of print jobs document. </summary>
        /// <param name="length"> Content length of the body in bytes. </param>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual Response<Stream> RetrieveData(long? length = null, CancellationToken cancellationToken = default)
        {
            // This is the same scope pattern as the async variant, but the call blocks the calling
            // thread until the REST client returns.
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.RetrieveData");
            scope.Start();
            try
            {
                // A null length is forwarded as is. This method does not check or default it.
                return RestClient.RetrieveData(length, cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Upload a datastream of print jobs document. </summary>
        /// <param name="data"> The data parameter value. </param>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual async Task<Response> UploadDataAsync(Stream data = null, CancellationToken cancellationToken = default)
        {
            // The upload scope is named apart from the retrieve scope, so tracing can tell uploads
            // and downloads of the document apart.
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.UploadData");
            scope.Start();
            try
            {
                // A null data stream is the default and is passed to the REST client without any
                // check here.
                return await RestClient.UploadDataAsync(data, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Upload a datastream of print jobs document. </summary>
        /// <param name="data"> The data parameter value. </param>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual Response UploadData(Stream data = null, CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.UploadData");
            scope.Start();
            try
            {
                // Same as the async upload: the stream, null included, is handed over untouched.
                return RestClient.UploadData(data, cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Check existence of print jobs document. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual async Task<Response> CheckDataAsync(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.CheckData");
            scope.Start();
            try
            {
                // A check reports existence through the returned Response. This wrapper adds no
                // interpretation of the status.
                return await RestClient.CheckDataAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Check existence of print jobs document. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual Response CheckData(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.CheckData");
            scope.Start();
            try
            {
                return RestClient.CheckData(cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Delete existing print jobs document. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        /// <returns> A <see cref="Response"/> on successfully deleting. </returns>
        public virtual async Task<Response> DeleteDataAsync(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.DeleteData");
            scope.Start();
            try
            {
                // A failure thrown by the REST client is recorded on the scope before it
                // propagates.
                return await RestClient.DeleteDataAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Delete existing print jobs document. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        /// <returns> A <see cref="Response"/> on successfully deleting. </returns>
        public virtual Response DeleteData(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.DeleteData");
            scope.Start();
            try
            {
                return RestClient.DeleteData(cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Retrieve metadata. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual async Task<Response<Stream>> RetrieveMetadataAsync(CancellationToken cancellationToken = default)
        {
            // Metadata calls follow the document pattern under their own scope names, so each kind
            // of content traces separately.
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.RetrieveMetadata");
            scope.Start();
            try
            {
                return await RestClient.RetrieveMetadataAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Retrieve metadata. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual Response<Stream> RetrieveMetadata(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.RetrieveMetadata");
            scope.Start();
            try
            {
                return RestClient.RetrieveMetadata(cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Upload metadata. </summary>
        /// <param name="data"> The data parameter value. </param>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual async Task<Response> UploadMetadataAsync(Stream data = null, CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.UploadMetadata");
            scope.Start();
            try
            {
                // Null metadata data is forwarded unchanged, matching the document and preview
                // uploads.
                return await RestClient.UploadMetadataAsync(data, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Upload metadata. </summary>
        /// <param name="data"> The data parameter value. </param>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual Response UploadMetadata(Stream data = null, CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.UploadMetadata");
            scope.Start();
            try
            {
                return RestClient.UploadMetadata(data, cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Check existence of metadata. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual async Task<Response> CheckMetadataAsync(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.CheckMetadata");
            scope.Start();
            try
            {
                return await RestClient.CheckMetadataAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Check existence of metadata. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual Response CheckMetadata(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.CheckMetadata");
            scope.Start();
            try
            {
                return RestClient.CheckMetadata(cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Delete existing metadata. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        /// <returns> A <see cref="Response"/> on successfully deleting. </returns>
        public virtual async Task<Response> DeleteMetadataAsync(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.DeleteMetadata");
            scope.Start();
            try
            {
                return await RestClient.DeleteMetadataAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Delete existing metadata. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        /// <returns> A <see cref="Response"/> on successfully deleting. </returns>
        public virtual Response DeleteMetadata(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.DeleteMetadata");
            scope.Start();
            try
            {
                return RestClient.DeleteMetadata(cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Download a datastream of print jobs preview. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual async Task<Response<Stream>> RetrievePreviewAsync(CancellationToken cancellationToken = default)
        {
            // Preview retrieval takes no length argument, unlike document retrieval, so the REST
            // client is asked for the whole preview.
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.RetrievePreview");
            scope.Start();
            try
            {
                return await RestClient.RetrievePreviewAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Download a datastream of print jobs preview. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual Response<Stream> RetrievePreview(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.RetrievePreview");
            scope.Start();
            try
            {
                return RestClient.RetrievePreview(cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Upload a preview of print-job content. </summary>
        /// <param name="data"> The data parameter value. </param>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual async Task<Response> UploadPreviewAsync(Stream data = null, CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.UploadPreview");
            scope.Start();
            try
            {
                // A null preview stream is forwarded without any check here.
                return await RestClient.UploadPreviewAsync(data, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Upload a preview of print-job content. </summary>
        /// <param name="data"> The data parameter value. </param>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual Response UploadPreview(Stream data = null, CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.UploadPreview");
            scope.Start();
            try
            {
                return RestClient.UploadPreview(data, cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Check existence of print jobs preview. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual async Task<Response> CheckPreviewAsync(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.CheckPreview");
            scope.Start();
            try
            {
                return await RestClient.CheckPreviewAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Check existence of print jobs preview. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        public virtual Response CheckPreview(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.CheckPreview");
            scope.Start();
            try
            {
                return RestClient.CheckPreview(cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Delete existing preview. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        /// <returns> A <see cref="Response"/> on successfully deleting. </returns>
        public virtual async Task<Response> DeletePreviewAsync(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.DeletePreview");
            scope.Start();
            try
            {
                // The awaited delete does not resume on the caller's context, for the same reason
                // as the other async calls.
                return await RestClient.DeletePreviewAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }

        /// <summary> Delete existing preview. </summary>
        /// <param name="cancellationToken"> The cancellation token to use. </param>
        /// <exception cref="RequestFailedException"> Service returned a non-success status code. </exception>
        /// <returns> A <see cref="Response"/> on successfully deleting. </returns>
        public virtual Response DeletePreview(CancellationToken cancellationToken = default)
        {
            using var scope = _clientDiagnostics.CreateScope("PrintJobClient.DeletePreview");
            scope.Start();
            try
            {
                // The sync delete blocks the caller and records any exception on the scope before
                // it is rethrown.
                return RestClient.DeletePreview(cancellationToken);
            }
            catch (Exception e)
            {
                scope.Failed(e);
                throw;
            }
        }
    }
}
