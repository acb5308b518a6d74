/*
 * For every connected client, fetches that user's recent devices from each site server's job
 * service and writes each server's result into a per-user cache. One job-service client is built
 * per site server at the start of a run and reused for all users. Each client's cached token is
 * resolved to a user first. Clients whose token lookup times out or yields no user are skipped,
 * while cancellation of the caller's own token ends the whole run.
 */
namespace Spooler.Emergency;

using Client.Authentication;
using Client.Connections;
using Configuration.SiteServerResolution;
using JobServiceCommunication;
using Microsoft.Extensions.Logging;
using Persistence;
using WelsaRio.Api.JobService.Models;

public class RecentDevicesSynchronizer : IRecentDevicesSynchronizer
{
    private readonly IAuthenticationTokenProvider authenticationTokenProvider;
    private readonly IClientConnectionsTracker clientConnectionsTracker;
    private readonly Func<IFreeformJobServiceClient> jobServiceFactory;
    private readonly ILogger<RecentDevicesSynchronizer> logger;
    private readonly IPerUserRecentDeviceRepository perUserRecentDeviceRepository;
    private readonly ISiteServerProvider siteServerProvider;

    public RecentDevicesSynchronizer(
        Func<IFreeformJobServiceClient> jobServiceFactory,
        ISiteServerProvider siteServerProvider,
        IClientConnectionsTracker clientConnectionsTracker,
        IAuthenticationTokenProvider authenticationTokenProvider,
        IPerUserRecentDeviceRepository perUserRecentDeviceRepository,
        ILogger<RecentDevicesSynchronizer> logger
    )
    {
        this.jobServiceFactory = jobServiceFactory;
        this.siteServerProvider = siteServerProvider;
        this.clientConnectionsTracker = clientConnectionsTracker;
        this.authenticationTokenProvider = authenticationTokenProvider;
        this.perUserRecentDeviceRepository = perUserRecentDeviceRepository;
        this.logger = logger;
    }

    public async Task SynchronizeDevices(CancellationToken cancellationToken)
    {
        // The site-server list is read once per call, and ToList materializes the clients so the
        // factory runs once per server rather than once per user. Setting BaseUri on each instance
        // relies on the factory returning a distinct client on each call.
        var jobServices = siteServerProvider.GetAllSiteServersBecauseIKnowWhatImDoing()
            .Select(
                siteServer =>
                {
                    var jobService = jobServiceFactory();
                    jobService.BaseUri = siteServer.GetJobServiceUri();
                    return jobService;
                }
            ).ToList();

        logger.LogInformation(
            "Syncing recent devices for {TotalSiteServers} site servers",
            jobServices.Count
        );

        foreach (var clientId in clientConnectionsTracker.GetAllConnectedClientIds())
        {
            // Checked once per client, before any token or network work for that client starts.
            cancellationToken.ThrowIfCancellationRequested();

            ApiUser? apiUser;
            try
            {
                apiUser = await authenticationTokenProvider
                    .RetrieveCachedTokenFromClient(
                        clientId,
                        cancellationToken
                    );
            }
            catch (OperationCanceledException e) when (e.CancellationToken != cancellationToken)
            {
                // Only cancellations not caused by the run's own token reach this handler, where
                // they are treated as a token timeout for this one client. A cancellation of the
                // run's token propagates and aborts the loop.
                logger.LogDebug(
                    "Could not retrieve recent devices for client with {ClientId} - retrieving the access token timed out: {Exception}",
                    clientId,
                    e.Message
                );
                continue;
            }

            // A null user means the client's token could not be turned into a user, so this client
            // is skipped with a warning.
            if (apiUser is null)
            {
                logger.LogWarning(
                    "Could not retrieve recent devices for client with {ClientId} - the client provided an invalid access token",
                    clientId
                );

                continue;
            }

            // Queries every site server for this user in parallel. Nothing here catches
            // exceptions, so if any server call throws, WhenAll rethrows and SynchronizeDevices
            // exits without handling the remaining clients.
            var results = await Task.WhenAll(
                jobServices.Select(
                    jobService => RunForOneUserAndOneSiteServer(
                        apiUser,
                        jobService,
                        cancellationToken
                    )
                )
            );

            // Each server's list is cached separately and in server order, so a user with two site
            // servers causes two UpdateCache calls.
            foreach (var result in results)
            {
                await perUserRecentDeviceRepository.UpdateCache(apiUser.Username, result);
            }

            // Sums the list sizes across servers: 3 devices from one server and 2 from another
            // logs 5. With no site servers the total is 0 and no cache update takes place.
            logger.LogDebug(
                "Retrieved & persisted a total of {TotalRecentDevices} recent devices for user {Username} from all site servers",
                results.Sum(result => result.Count),
                apiUser.Username
            );
        }
    }

    /// <summary>
    /// Fetches one user's recent devices from one job service and returns the response body
    /// unchanged. Exceptions are not caught here and surface through WhenAll in the caller.
    /// </summary>
    private async Task<IList<RecentDevice>> RunForOneUserAndOneSiteServer(
        ApiUser apiUser,
        WelsaRio.Api.JobService.IJobService jobService,
        CancellationToken cancellationToken
    )
    {
        var response = await jobService.GetRecentDevicesAsync(
            apiUser.Username,
            cancellationToken
        );

        return response.Body;
    }
}
