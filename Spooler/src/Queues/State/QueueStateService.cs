/*
 * Records, removes and lists a user's deployed direct queues on the remote job service, sending
 * the caller's access token as an authorization header with every request. Each method turns the
 * HTTP outcome into a simple result. The expected status code yields true or the mapped list. Any
 * other status, or an HttpOperationException, yields false or null. Other exception types are not
 * caught here and reach the caller.
 */
using Microsoft.Extensions.Logging;
using System.Net;
using AutoMapper;
using Microsoft.Rest;
using Spooler.Queues.Management;
using Spooler.JobServiceCommunication.Extensions;
using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;

namespace Spooler.Queues.State;

internal class QueueStateService : IQueueStateService
{
    private readonly WelsaRio.Api.JobService.IJobService jobService;
    private readonly ILogger<QueueStateService> logger;
    private readonly IMapper mapper;

    public QueueStateService(WelsaRio.Api.JobService.IJobService jobService, IMapper mapper, ILogger<QueueStateService> logger)
    {
        this.jobService = jobService;
        this.mapper = mapper;
        this.logger = logger;
    }

    /// <summary>
    /// Only 201 Created counts as stored, so any other status, including 200, returns false after
    /// logging the code.
    /// </summary>
    public async Task<bool> AddQueue(string username, string queueName, string accessToken, CancellationToken cancellationToken)
    {
        try
        {
            HttpOperationResponse deployedQueue = await jobService.StoreDeployedDirectQueueWithHttpMessagesAsync(username, queueName, HeaderUtilities.CreateAuthorizationHeader(accessToken), cancellationToken);

            if (deployedQueue.Response.StatusCode == HttpStatusCode.Created)
            {
                return true;
            }
            logger.LogError("Queue could not be stored for user, received invalid status code {StatusCode}", deployedQueue.Response.StatusCode);
            return false;
        }
        catch (HttpOperationException exception)
        {
            logger.LogError(exception, "Queue could not be stored for user");
            return false;
        }
    }

    /// <summary>
    /// Only 204 NoContent counts as deleted, and every other status returns false after logging.
    /// </summary>
    public async Task<bool> DeleteQueue(string username, string queueName, string accessToken, CancellationToken cancellationToken)
    {
        try
        {
            HttpOperationResponse deployedQueue = await jobService.DeleteDeployedDirectQueueWithHttpMessagesAsync(username, queueName, HeaderUtilities.CreateAuthorizationHeader(accessToken), cancellationToken);

            if (deployedQueue.Response.StatusCode == HttpStatusCode.NoContent)
            {
                return true;
            }
            logger.LogError("Queue could not be stored for user, received invalid status code {StatusCode}", deployedQueue.Response.StatusCode);
            return false;
        }
        catch (HttpOperationException exception)
        {
            logger.LogError(exception, "Queue could not be stored for user");
            return false;
        }
    }

    public async Task<IEnumerable<PrintQueueDescriptor>?> GetQueues(string username, string accessToken, CancellationToken cancellationToken)
    {
        try
        {
            // The three default arguments are passed as their default values, so only the username
            // and authorization header shape the request.
            HttpOperationResponse<IList<DirectQueue>, RetrieveDeployedDirectQueuesHeaders>
                response = await jobService.RetrieveDeployedDirectQueuesWithHttpMessagesAsync(username, default, default, default, HeaderUtilities.CreateAuthorizationHeader(accessToken), cancellationToken);
            // A non-OK status returns null without logging. An OK body is mapped through the
            // DirectQueue map, so Driver stays null on every descriptor.
            return response.Response.StatusCode == HttpStatusCode.OK ? mapper.Map<IList<PrintQueueDescriptor>>(response.Body) : default;
        }
        catch (HttpOperationException exception)
        {
            logger.LogError(exception, "Could not retrieve queue state for user {Username}", username);
            return null;
        }
    }
}
