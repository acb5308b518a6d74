using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.JobServiceCommunication.Extensions
{
    /// <summary>
    /// Extension class for JobService.
    /// </summary>
    public static class JobServiceExtensions
    {
        /// <summary>
        /// Sends a job ticket.
        /// </summary>
        /// <param name="jobService">The job service.</param>
        /// <param name="jobTicket">The job ticket.</param>
        /// <param name="headers">The request headers.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task.</returns>
        public static async Task<bool> SendJobTicket(this IJobService jobService, JobTicket jobTicket, Dictionary<string, List<string>> headers = null, CancellationToken cancellationToken = default)
        {
            // This checks only that a response object came back. HTTP errors reach the caller as
            // exceptions from the generated client, not as false.
            var result = await jobService.CreateJobWithHttpMessagesAsync(jobTicket, headers, cancellationToken).ConfigureAwait(false);

            return result != null;
        }

        /// <summary>
        /// Sends a job ticket.
        /// </summary>
        /// <param name="jobService">The job service.</param>
        /// <param name="jobTicket">The job ticket.</param>
        /// <param name="accessToken">The access token.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task.</returns>
        public static async Task<bool> SendJobTicket(this IJobService jobService, JobTicket jobTicket, string accessToken, CancellationToken cancellationToken = default)
        {
            // With a blank token, the ticket is sent with no Authorization header.
            var headers = HeaderUtilities.CreateAuthorizationHeader(accessToken);
            var result = await jobService.CreateJobWithHttpMessagesAsync(jobTicket, headers, cancellationToken).ConfigureAwait(false);

            return result != null;
        }

        /// <summary>
        /// Retrieves direct queues from the server.
        /// </summary>
        /// <param name="jobService">The job service.</param>
        /// <param name="accessToken">The access token.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The direct queue names.</returns>
        public static async Task<ISet<string>> GetAllDirectQueueNames(this IJobService jobService, string accessToken, CancellationToken cancellationToken)
        {
            var headers = HeaderUtilities.CreateAuthorizationHeader(accessToken);
            // The names are put into a set, so duplicate queue names collapse into one. A null
            // body would throw.
            return (await jobService.RetrieveDirectQueuesWithHttpMessagesAsync(customHeaders: headers, cancellationToken: cancellationToken)).Body
                .Select(x => x.Name)
                .ToHashSet();
        }
    }
}
