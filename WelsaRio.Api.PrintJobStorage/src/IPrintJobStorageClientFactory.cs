using System;
using Azure;
using Azure.Core;

namespace WelsaRio.Api.PrintJobStorage
{
    /// <summary> Experimental <see href="https://github.com/Azure/azure-sdk-for-net/blob/master/sdk/core/Azure.Core/samples/ExperimentalCodeGeneration.md#organizing-multiple-clients-into-a-single-factory">client factory</see>. Allows to create API clients without exposing the details how they should be constructed and sharing their <see cref="ClientOptions"/> and <see cref="Azure.Core.Pipeline.HttpPipeline"/>.</summary>
    public interface IPrintJobStorageClientFactory
    {
        /// <summary>
        /// Each create method takes the endpoint per call, so one factory can serve several service
        /// endpoints.
        /// </summary>
        PrintJobClient CreatePrintJobClient(Uri printJobStorageUri, string tenantId, Guid printJobId);

        PrintJobsClient CreatePrintJobsClient(Uri printJobStorageUri, string tenantId);

        HealthClient CreateHealthClient(Uri printJobStorageUri);
    }
}
