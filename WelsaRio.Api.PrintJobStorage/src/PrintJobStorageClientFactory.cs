using System;
using System.Net.Http;
using Azure;
using Azure.Core;
using Azure.Core.Pipeline;

namespace WelsaRio.Api.PrintJobStorage
{
    /// <summary> Client factory. Allows to create API clients without exposing the details how they should be constructed and sharing their <see cref="ClientOptions"/> and <see cref="HttpPipeline"/>. </summary>
    public class PrintJobStorageClientFactory : IPrintJobStorageClientFactory
    {
        /// <summary>
        /// All clients this factory creates send through this one transport, so they share its
        /// HttpClient and connections.
        /// </summary>
        private readonly HttpClientTransport _sharedTransport;

        /// <summary> Initializes a new instance of <see cref="PrintJobStorageClientFactory"/>. </summary>
        /// <param name="messageHandler"> The message handler to be used to send HTTP request messages. </param>
        public PrintJobStorageClientFactory(HttpMessageHandler messageHandler)
        {
            _sharedTransport = new HttpClientTransport(messageHandler);
        }

        /// <summary> Initializes a new instance of <see cref="PrintJobStorageClientFactory"/>. </summary>
        /// <param name="client"> The <see cref="HttpClient"/> to use to send requests. </param>
        public PrintJobStorageClientFactory(HttpClient client)
        {
            _sharedTransport = new HttpClientTransport(client);
        }

        /// <param name="printJobStorageUri"> Print Storage service endpoint. </param>
        public PrintJobClient CreatePrintJobClient(Uri printJobStorageUri, string tenantId, Guid printJobId)
        {
            // New options and diagnostics are built on every call, so changes to one client's
            // options never reach another.
            var options = new PrintJobStorageAPIClientOptions();
            var diagnostics = new ClientDiagnostics(options);
            // The pipeline holds only the shared transport, with no policies added, so requests go
            // out without retries or authentication.
            var pipeline = new HttpPipeline(_sharedTransport);
            // The GUID is turned into its default string form before being handed to the client.
            return new PrintJobClient(diagnostics, pipeline, printJobId.ToString(), tenantId, printJobStorageUri);
        }

        /// <param name="printJobStorageUri"> Print Storage service endpoint. </param>
        public PrintJobsClient CreatePrintJobsClient(Uri printJobStorageUri, string tenantId)
        {
            var options = new PrintJobStorageAPIClientOptions();
            var diagnostics = new ClientDiagnostics(options);
            var pipeline = new HttpPipeline(_sharedTransport);
            // Argument checks happen in the client constructors, so a null tenant ID throws from
            // here.
            return new PrintJobsClient(diagnostics, pipeline, tenantId, printJobStorageUri);
        }

        /// <param name="printJobStorageUri"> Print Storage service endpoint. </param>
        public HealthClient CreateHealthClient(Uri printJobStorageUri)
        {
            var options = new PrintJobStorageAPIClientOptions();
            var diagnostics = new ClientDiagnostics(options);
            var pipeline = new HttpPipeline(_sharedTransport);
            return new HealthClient(diagnostics, pipeline, printJobStorageUri);
        }
    }
}
