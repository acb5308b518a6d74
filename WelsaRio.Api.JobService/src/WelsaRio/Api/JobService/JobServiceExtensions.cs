using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WelsaRio.Api.JobService.Models;

namespace WelsaRio.Api.JobService
{
    /// <summary>
    /// Extension methods for JobService.
    /// </summary>
    public static class JobServiceExtensions
    {
            /// <summary>
            /// Receives status from the spooler. If the status is changed from the previous request,
            /// an event will send out over SignalR.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='body'>
            /// Model containing the status of the spooler.
            /// </param>
            public static void SendSpoolerStatus(this IJobService operations, System.Guid spoolerId, SpoolerStatus body)
            {
                // Blocks the calling thread until the request completes, so a caller on a UI or
                // single-threaded synchronization context can deadlock. The async overload uses
                // ConfigureAwait(false) on its own awaits, which lowers but does not remove that
                // risk.
                operations.SendSpoolerStatusAsync(spoolerId, body).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Receives status from the spooler. If the status is changed from the previous request,
            /// an event will send out over SignalR.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='body'>
            /// Model containing the status of the spooler.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task SendSpoolerStatusAsync(this IJobService operations, System.Guid spoolerId, SpoolerStatus body, CancellationToken cancellationToken = default(CancellationToken))
            {
                (await operations.SendSpoolerStatusWithHttpMessagesAsync(spoolerId, body, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Retrieves updated assembly.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='version'>
            /// Current version of the assembly.
            /// </param>
            /// <param name='platform'>
            /// Platform for which is the request.
            /// </param>
            /// <param name='platformArchitecture'>
            /// Architecture of the platform if applicable.
            /// </param>
            public static System.IO.Stream RetrieveUpdate(this IJobService operations, System.Guid spoolerId, string version, string platform, string platformArchitecture = default(string))
            {
                // Blocks until the stream is returned. The stream belongs to the caller, who must
                // dispose it.
                return operations.RetrieveUpdateAsync(spoolerId, version, platform, platformArchitecture).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Retrieves updated assembly.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='version'>
            /// Current version of the assembly.
            /// </param>
            /// <param name='platform'>
            /// Platform for which is the request.
            /// </param>
            /// <param name='platformArchitecture'>
            /// Architecture of the platform if applicable.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<System.IO.Stream> RetrieveUpdateAsync(this IJobService operations, System.Guid spoolerId, string version, string platform, string platformArchitecture = default(string), CancellationToken cancellationToken = default(CancellationToken))
            {
                // The response is deliberately not placed in a using block, because disposing it
                // would also close the content stream that is handed back as the body.
                var _result = await operations.RetrieveUpdateWithHttpMessagesAsync(spoolerId, version, platform, platformArchitecture, null, cancellationToken).ConfigureAwait(false);
                // Only the request message is released here. The response and its body stream stay
                // open until the caller disposes the returned stream.
                _result.Request.Dispose();
                // Returns the live response stream rather than a copy, so read it to the end
                // before disposing it and do not expect it to be seekable.
                return _result.Body;
            }

            /// <summary>
            /// Sends generic signal-R command/event for specified spooler.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static void SendCommandForSpooler(this IJobService operations, System.Guid spoolerId, Command body)
            {
                // Blocking wrapper. Failures surface as the exception thrown by the async call
                // rather than as an AggregateException, because GetAwaiter().GetResult() unwraps
                // it.
                operations.SendCommandForSpoolerAsync(spoolerId, body).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Sends generic signal-R command/event for specified spooler.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task SendCommandForSpoolerAsync(this IJobService operations, System.Guid spoolerId, Command body, CancellationToken cancellationToken = default(CancellationToken))
            {
                (await operations.SendCommandForSpoolerWithHttpMessagesAsync(spoolerId, body, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Returns non-expired job tickets for the user. Optionally, you can filter the
            /// tickets by preferred Terminal and a specified folder.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='userName'>
            /// Username
            /// </param>
            /// <param name='terminalId'>
            /// (Optional) Preferred Terminal ID
            /// </param>
            /// <param name='folder'>
            /// (Optional) Specified folder guid
            /// </param>
            public static IList<JobTicket> RetrieveJobs(this IJobService operations, string userName, long? terminalId = default(long?), string folder = default(string), int? page = default(int?), int? limit = default(int?))
            {
                // Blocking wrapper. Null page, limit, terminalId or folder are passed through
                // unchanged, leaving the paging and filtering defaults to the service.
                return operations.RetrieveJobsAsync(userName, terminalId, folder, page, limit).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Returns non-expired job tickets for the user. Optionally, you can filter the
            /// tickets by preferred Terminal and a specified folder.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='userName'>
            /// Username
            /// </param>
            /// <param name='terminalId'>
            /// (Optional) Preferred Terminal ID
            /// </param>
            /// <param name='folder'>
            /// (Optional) Specified folder guid
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<IList<JobTicket>> RetrieveJobsAsync(this IJobService operations, string userName, long? terminalId = default(long?), string folder = default(string), int? page = default(int?), int? limit = default(int?), CancellationToken cancellationToken = default(CancellationToken))
            {
                // The response can be disposed before the body is returned, because the body is
                // already a deserialized list that does not depend on the open connection.
                using (var _result = await operations.RetrieveJobsWithHttpMessagesAsync(userName, terminalId, folder, page, limit, null, cancellationToken).ConfigureAwait(false))
                {
                    // The body may be null if the service sends no content, so callers should not
                    // assume an empty list.
                    return _result.Body;
                }
            }

            /// <summary>
            /// Creates job ticket based on specified JobID
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='body'>
            /// Print job containing filled job ticket.
            /// </param>
            public static JobTicket CreateJob(this IJobService operations, JobTicket body)
            {
                // Blocking wrapper. The created ticket is returned, but the Location header (see
                // CreateJobHeaders) is only available through the WithHttpMessages call.
                return operations.CreateJobAsync(body).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Creates job ticket based on specified JobID
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='body'>
            /// Print job containing filled job ticket.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<JobTicket> CreateJobAsync(this IJobService operations, JobTicket body, CancellationToken cancellationToken = default(CancellationToken))
            {
                // Disposing the response after deserialization is safe, because the ticket is a
                // plain object.
                using (var _result = await operations.CreateJobWithHttpMessagesAsync(body, null, cancellationToken).ConfigureAwait(false))
                {
                    return _result.Body;
                }
            }

            /// <summary>
            /// Deletes job ticket based on specified JobID.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static DeletionResult DeleteJobs(this IJobService operations, DeleteRequest body)
            {
                // Blocking wrapper for bulk deletion. Per-job outcomes come back in
                // DeletionResult.Results.
                return operations.DeleteJobsAsync(body).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Deletes job ticket based on specified JobID.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<DeletionResult> DeleteJobsAsync(this IJobService operations, DeleteRequest body, CancellationToken cancellationToken = default(CancellationToken))
            {
                // A single request carries every id in DeleteRequest.Ids, and the result is read
                // before the response is disposed.
                using (var _result = await operations.DeleteJobsWithHttpMessagesAsync(body, null, cancellationToken).ConfigureAwait(false))
                {
                    return _result.Body;
                }
            }

            /// <summary>
            /// Get job ticket based on specified JobID
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static JobTicket RetrieveJob(this IJobService operations, System.Guid jobId)
            {
                // Blocking wrapper. An unknown jobId surfaces as whatever exception the underlying
                // call throws.
                return operations.RetrieveJobAsync(jobId).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Get job ticket based on specified JobID
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<JobTicket> RetrieveJobAsync(this IJobService operations, System.Guid jobId, CancellationToken cancellationToken = default(CancellationToken))
            {
                // The ticket is deserialized before the response is disposed, so the returned
                // object stays usable.
                using (var _result = await operations.RetrieveJobWithHttpMessagesAsync(jobId, null, cancellationToken).ConfigureAwait(false))
                {
                    return _result.Body;
                }
            }

            /// <summary>
            /// Deletes job ticket based on specified JobID.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static void DeleteJob(this IJobService operations, System.Guid jobId)
            {
                // Blocking wrapper. No result is returned, so success is signalled only by the
                // absence of an exception.
                operations.DeleteJobAsync(jobId).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Deletes job ticket based on specified JobID.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task DeleteJobAsync(this IJobService operations, System.Guid jobId, CancellationToken cancellationToken = default(CancellationToken))
            {
                (await operations.DeleteJobWithHttpMessagesAsync(jobId, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Update job ticket based on specified JobID.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='body'>
            /// Object containing fields to update.
            /// </param>
            public static JobTicket UpdateJob(this IJobService operations, System.Guid jobId, JobTicketPatch body)
            {
                // Blocking wrapper. Only the fields set in the patch body are meant to change, and
                // the updated ticket is returned.
                return operations.UpdateJobAsync(jobId, body).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Update job ticket based on specified JobID.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='body'>
            /// Object containing fields to update.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<JobTicket> UpdateJobAsync(this IJobService operations, System.Guid jobId, JobTicketPatch body, CancellationToken cancellationToken = default(CancellationToken))
            {
                // The returned ticket is the service's view after the patch, not the body that was
                // sent.
                using (var _result = await operations.UpdateJobWithHttpMessagesAsync(jobId, body, null, cancellationToken).ConfigureAwait(false))
                {
                    return _result.Body;
                }
            }

            /// <summary>
            /// Sends thumbnail to the JobTicket corresponding to jobId.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='jobId'>
            /// Id of the print job
            /// </param>
            /// <param name='image'>
            /// Preview in supported format
            /// </param>
            /// <param name='previewImageContentType'>
            /// Type of image, that is being send. (Allowed image/png, image/tiff,
            /// application/pdf.)
            /// </param>
            public static void SendJobPreview(this IJobService operations, System.Guid jobId, System.IO.Stream image, PreviewImageType previewImageContentType)
            {
                // Blocking wrapper. The image stream is not disposed here and stays owned by the
                // caller.
                operations.SendJobPreviewAsync(jobId, image, previewImageContentType).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Sends thumbnail to the JobTicket corresponding to jobId.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='jobId'>
            /// Id of the print job
            /// </param>
            /// <param name='image'>
            /// Preview in supported format
            /// </param>
            /// <param name='previewImageContentType'>
            /// Type of image, that is being send. (Allowed image/png, image/tiff,
            /// application/pdf.)
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task SendJobPreviewAsync(this IJobService operations, System.Guid jobId, System.IO.Stream image, PreviewImageType previewImageContentType, CancellationToken cancellationToken = default(CancellationToken))
            {
                (await operations.SendJobPreviewWithHttpMessagesAsync(jobId, image, previewImageContentType, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Creates print session based on print request
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='body'>
            /// Print request from the device.
            /// </param>
            public static PrintSession CreatePrintSession(this IJobService operations, PrintRequest body)
            {
                // Blocking wrapper. The session URL is only available from
                // CreatePrintSessionHeaders through the WithHttpMessages call.
                return operations.CreatePrintSessionAsync(body).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Creates print session based on print request
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='body'>
            /// Print request from the device.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<PrintSession> CreatePrintSessionAsync(this IJobService operations, PrintRequest body, CancellationToken cancellationToken = default(CancellationToken))
            {
                // The session object is fully deserialized before the response is disposed.
                using (var _result = await operations.CreatePrintSessionWithHttpMessagesAsync(body, null, cancellationToken).ConfigureAwait(false))
                {
                    return _result.Body;
                }
            }

            /// <summary>
            /// Updates print session based on IP address and port.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='printSessionId'>
            /// Id of the print session
            /// </param>
            /// <param name='body'>
            /// Print session parameters to patch
            /// </param>
            public static void UpdatePrintSession(this IJobService operations, System.Guid printSessionId, PrintSession body)
            {
                // Blocking wrapper. The service's reply body is discarded, and only an exception
                // signals failure.
                operations.UpdatePrintSessionAsync(printSessionId, body).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Updates print session based on IP address and port.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='printSessionId'>
            /// Id of the print session
            /// </param>
            /// <param name='body'>
            /// Print session parameters to patch
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task UpdatePrintSessionAsync(this IJobService operations, System.Guid printSessionId, PrintSession body, CancellationToken cancellationToken = default(CancellationToken))
            {
                (await operations.UpdatePrintSessionWithHttpMessagesAsync(printSessionId, body, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Retrieves whether job for user exists
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static void JobForUserExists(this IJobService operations, string userId, System.Guid jobId)
            {
                // Returns nothing, so existence is conveyed only by success versus a thrown
                // exception, never by a value.
                operations.JobForUserExistsAsync(userId, jobId).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Retrieves whether job for user exists
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task JobForUserExistsAsync(this IJobService operations, string userId, System.Guid jobId, CancellationToken cancellationToken = default(CancellationToken))
            {
                (await operations.JobForUserExistsWithHttpMessagesAsync(userId, jobId, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Retrieves the recent devices for user
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static IList<RecentDevice> GetRecentDevicesForUser(this IJobService operations, string username)
            {
                // Blocking wrapper around the recent-devices lookup.
                return operations.GetRecentDevicesForUserAsync(username).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Retrieves the recent devices for user
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<IList<RecentDevice>> GetRecentDevicesForUserAsync(this IJobService operations, string username, CancellationToken cancellationToken = default(CancellationToken))
            {
                // The list is materialized before the response is disposed.
                using (var _result = await operations.GetRecentDevicesForUserWithHttpMessagesAsync(username, null, cancellationToken).ConfigureAwait(false))
                {
                    return _result.Body;
                }
            }

            /// <summary>
            /// Ping the API to see if it is available.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static void Ping(this IJobService operations)
            {
                // Blocking availability check. It succeeds silently, or throws if the service is
                // unreachable or returns an error.
                operations.PingAsync().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Ping the API to see if it is available.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task PingAsync(this IJobService operations, CancellationToken cancellationToken = default(CancellationToken))
            {
                (await operations.PingWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Retrieves the health of service
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static Health RetrieveHealth(this IJobService operations)
            {
                // Blocking wrapper. The Health body is deserialized before the response is
                // released.
                return operations.RetrieveHealthAsync().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Retrieves the health of service
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<Health> RetrieveHealthAsync(this IJobService operations, CancellationToken cancellationToken = default(CancellationToken))
            {
                // The health object outlives the disposed response because it holds only
                // deserialized values.
                using (var _result = await operations.RetrieveHealthWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false))
                {
                    return _result.Body;
                }
            }

            /// <summary>
            /// Retrieves system-wide list of direct queues (print queues defined directly on the device).
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static IList<DirectQueue> RetrieveDirectQueues(this IJobService operations, int? page = default(int?), int? limit = default(int?), string substring = default(string))
            {
                // Blocking wrapper. Null page, limit or substring leave the service defaults in
                // effect.
                return operations.RetrieveDirectQueuesAsync(page, limit, substring).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Retrieves system-wide list of direct queues (print queues defined directly on the device).
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<IList<DirectQueue>> RetrieveDirectQueuesAsync(this IJobService operations, int? page = default(int?), int? limit = default(int?), string substring = default(string), CancellationToken cancellationToken = default(CancellationToken))
            {
                // The returned list is one page, as selected by page and limit.
                using (var _result = await operations.RetrieveDirectQueuesWithHttpMessagesAsync(page, limit, substring, null, cancellationToken).ConfigureAwait(false))
                {
                    return _result.Body;
                }
            }

            /// <summary>
            /// Retrieves list of direct queues (print queues defined directly on the device) user
            /// have permissions to print to.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static IList<DirectQueue> RetrieveUsersDirectQueues(this IJobService operations, string username, int? page = default(int?), int? limit = default(int?), string substring = default(string))
            {
                // Blocking wrapper, scoped to the queues the given user may print to.
                return operations.RetrieveUsersDirectQueuesAsync(username, page, limit, substring).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Retrieves list of direct queues (print queues defined directly on the device) user
            /// have permissions to print to.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<IList<DirectQueue>> RetrieveUsersDirectQueuesAsync(this IJobService operations, string username, int? page = default(int?), int? limit = default(int?), string substring = default(string), CancellationToken cancellationToken = default(CancellationToken))
            {
                // The list is read before the response is disposed.
                using (var _result = await operations.RetrieveUsersDirectQueuesWithHttpMessagesAsync(username, page, limit, substring, null, cancellationToken).ConfigureAwait(false))
                {
                    return _result.Body;
                }
            }

            /// <summary>
            /// Retrieves list of deployed direct queues (print queues defined directly on the
            /// device) user have deployed on his device.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static IList<DirectQueue> RetrieveDeployedDirectQueues(this IJobService operations, string username, int? page = default(int?), int? limit = default(int?), string substring = default(string))
            {
                // Blocking wrapper, scoped to the queues the given user has deployed.
                return operations.RetrieveDeployedDirectQueuesAsync(username, page, limit, substring).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Retrieves list of deployed direct queues (print queues defined directly on the
            /// device) user have deployed on his device.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<IList<DirectQueue>> RetrieveDeployedDirectQueuesAsync(this IJobService operations, string username, int? page = default(int?), int? limit = default(int?), string substring = default(string), CancellationToken cancellationToken = default(CancellationToken))
            {
                // The list is read before the response is disposed.
                using (var _result = await operations.RetrieveDeployedDirectQueuesWithHttpMessagesAsync(username, page, limit, substring, null, cancellationToken).ConfigureAwait(false))
                {
                    return _result.Body;
                }
            }

            /// <summary>
            /// Store information, that user with this username has deployed a direct queue on
            /// his device.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static void StoreDeployedDirectQueue(this IJobService operations, string username, string queueName)
            {
                // Blocking wrapper. Storing is a write, so calling it again with the same pair
                // issues another request.
                operations.StoreDeployedDirectQueueAsync(username, queueName).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Store information, that user with this username has deployed a direct queue on
            /// his device.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task StoreDeployedDirectQueueAsync(this IJobService operations, string username, string queueName, CancellationToken cancellationToken = default(CancellationToken))
            {
                (await operations.StoreDeployedDirectQueueWithHttpMessagesAsync(username, queueName, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Delete information, that user with this username has deployed a direct queue on
            /// his device.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static void DeleteDeployedDirectQueue(this IJobService operations, string username, string queueName)
            {
                // Blocking wrapper for removing a stored deployment record.
                operations.DeleteDeployedDirectQueueAsync(username, queueName).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Delete information, that user with this username has deployed a direct queue on
            /// his device.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task DeleteDeployedDirectQueueAsync(this IJobService operations, string username, string queueName, CancellationToken cancellationToken = default(CancellationToken))
            {
                (await operations.DeleteDeployedDirectQueueWithHttpMessagesAsync(username, queueName, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }
    }
}
