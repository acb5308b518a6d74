using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Rest;
using Newtonsoft.Json;
using WelsaRio.Api.JobService.Models;

namespace WelsaRio.Api.JobService
{
    /// <summary>
    /// Client for the job service REST API. Every operation throws HttpOperationException when the
    /// service answers with a status code the operation does not expect.
    /// </summary>
    public partial interface IJobService : IDisposable
    {
        /// <summary>
        /// The base URI of the service; operation paths are appended to it.
        /// </summary>
        Uri BaseUri { get; set; }

        JsonSerializerSettings SerializationSettings { get; }

        JsonSerializerSettings DeserializationSettings { get; }

        Task<HttpOperationResponse> SendSpoolerStatusWithHttpMessagesAsync(Guid spoolerId, SpoolerStatus body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse<Stream>> RetrieveUpdateWithHttpMessagesAsync(Guid spoolerId, string version, string platform, string platformArchitecture = default(string), Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse> SendCommandForSpoolerWithHttpMessagesAsync(Guid spoolerId, Command body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse<IList<JobTicket>>> RetrieveJobsWithHttpMessagesAsync(string userName, long? terminalId = default(long?), string folder = default(string), int? page = default(int?), int? limit = default(int?), Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse<JobTicket, CreateJobHeaders>> CreateJobWithHttpMessagesAsync(JobTicket body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse<DeletionResult>> DeleteJobsWithHttpMessagesAsync(DeleteRequest body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse<JobTicket>> RetrieveJobWithHttpMessagesAsync(Guid jobId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse> DeleteJobWithHttpMessagesAsync(Guid jobId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse<JobTicket>> UpdateJobWithHttpMessagesAsync(Guid jobId, JobTicketPatch body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse> SendJobPreviewWithHttpMessagesAsync(Guid jobId, Stream image, PreviewImageType previewImageContentType, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse<PrintSession, CreatePrintSessionHeaders>> CreatePrintSessionWithHttpMessagesAsync(PrintRequest body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse> UpdatePrintSessionWithHttpMessagesAsync(Guid printSessionId, PrintSession body, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Succeeds only when the job belongs to the user; any other answer throws.
        /// </summary>
        Task<HttpOperationResponse> JobForUserExistsWithHttpMessagesAsync(string userId, Guid jobId, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse<IList<RecentDevice>>> GetRecentDevicesForUserWithHttpMessagesAsync(string username, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// The recent devices of a user, as GetRecentDevicesForUserWithHttpMessagesAsync without
        /// custom headers.
        /// </summary>
        Task<HttpOperationResponse<IList<RecentDevice>>> GetRecentDevicesAsync(string username, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse> PingWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse<Health>> RetrieveHealthWithHttpMessagesAsync(Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse<IList<DirectQueue>, RetrieveDirectQueuesHeaders>> RetrieveDirectQueuesWithHttpMessagesAsync(int? page = default(int?), int? limit = default(int?), string substring = default(string), Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse<IList<DirectQueue>, RetrieveUsersDirectQueuesHeaders>> RetrieveUsersDirectQueuesWithHttpMessagesAsync(string username, int? page = default(int?), int? limit = default(int?), string substring = default(string), Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        Task<HttpOperationResponse<IList<DirectQueue>, RetrieveDeployedDirectQueuesHeaders>> RetrieveDeployedDirectQueuesWithHttpMessagesAsync(string username, int? page = default(int?), int? limit = default(int?), string substring = default(string), Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Answers 201 when the deployment was stored.
        /// </summary>
        Task<HttpOperationResponse> StoreDeployedDirectQueueWithHttpMessagesAsync(string username, string queueName, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Answers 204 when the deployment was deleted.
        /// </summary>
        Task<HttpOperationResponse> DeleteDeployedDirectQueueWithHttpMessagesAsync(string username, string queueName, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
