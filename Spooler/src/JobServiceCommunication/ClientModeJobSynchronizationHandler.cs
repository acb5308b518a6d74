/*
 * Sends stored jobs that are still flagged as needing synchronization to the JobService, each with
 * an access token fetched for the user who submitted it. A static semaphore lets only one run
 * proceed at a time across all instances. Direct-queue names are fetched once per run with the
 * first usable token, and jobs for those queues are deleted from the store instead of sent. A job
 * whose ticket is accepted has its flag cleared and saved; any job that fails is logged and stays
 * flagged for a later run.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Rest;
using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;
using Spooler.Client.Authentication;
using Spooler.Domain;
using Spooler.JobReception.Store;
using TorleTec.Logging.Keywords;
using AutoMapper;
using Spooler.JobServiceCommunication.Extensions;

namespace Spooler.JobServiceCommunication
{
    internal class ClientModeJobSynchronizationHandler : IJobSynchronizationHandler
    {
        /// <summary>
        /// Static, so every instance in the process shares it; an initial count of 1 makes
        /// overlapping runs wait instead of sending the same jobs twice.
        /// </summary>
        private static readonly SemaphoreSlim synchronizationLock = new SemaphoreSlim(1);

        private readonly IAuthenticationTokenProvider authenticationTokenProvider;

        private readonly IJobService jobService;

        private readonly IJobStore jobStore;

        private readonly ILogger<ClientModeJobSynchronizationHandler> logger;

        private readonly IMapper mapper;

        public ClientModeJobSynchronizationHandler(IJobService jobService, IAuthenticationTokenProvider authenticationTokenProvider, IJobStore jobStore, IMapper mapper, ILogger<ClientModeJobSynchronizationHandler> logger)
        {
            this.jobService = jobService;
            this.authenticationTokenProvider = authenticationTokenProvider;
            this.jobStore = jobStore;
            this.mapper = mapper;
            this.logger = logger;
        }

        public async Task SynchronizeOfflineJobs(CancellationToken cancellationToken)
        {
            // The wait sits before the try, so a cancellation here throws to the caller without
            // reaching the finally and releasing a lock it never took.
            await synchronizationLock.WaitAsync(cancellationToken);
            logger.LogDebug("Synchronizing offline/not synchronized jobs after JobService outage.");
            try
            {
                var savedJobGuids = await jobStore.GetAllJobIds(cancellationToken);
                // Stays null until the first job with a usable token needs it, so the list is
                // fetched at most once per run and not at all when no job is flagged.
                ISet<string>? directQueueNames = null;

                foreach (var jobId in savedJobGuids)
                {
                    var jobInfo = await jobStore.GetJobInfo(jobId, cancellationToken);
                    if (jobInfo.NeedsSynchronization)
                    {
                        logger.LogDebug("Synchronizing job {JobGuid}", jobId);

                        // false allows a cached token; SynchronizeJob passes true to force a fresh
                        // one after a 401.
                        var apiUser = await authenticationTokenProvider.RetrieveTokenFromClient(jobInfo.ReceivedUserName, false, cancellationToken);
                        var accessToken = apiUser?.AccessToken;

                        if (string.IsNullOrEmpty(accessToken))
                        {
                            logger.LogError("Received null or empty access token, cannot synchronize job {JobGuid}.", jobId);
                            // The job keeps its flag, so a later run tries it again.
                            continue;
                        }

                        if (directQueueNames == null)
                        {
                            directQueueNames = await GetAllDirectQueueNames(accessToken, cancellationToken);
                            if (directQueueNames == null)
                            {
                                logger.LogError("Failed to obtain direct queue names, ending synchronization.");
                                // Ends the whole run, leaving this and all later jobs flagged; the
                                // finally still releases the lock.
                                return;
                            }
                        }

                        //We don't synchronize direct queue jobs
                        if (directQueueNames.Contains(jobInfo.QueueName))
                        {
                            logger.LogDebug($"Job {{JobGuid}} for queue {jobInfo.QueueName} will be discarded, direct queue jobs are not synchronized.", jobId);

                            // Direct-queue jobs are removed, not unflagged; if the delete fails
                            // the job stays flagged and the next run tries to delete it again.
                            if (!await jobStore.Delete(jobId, cancellationToken))
                            {
                                logger.LogError("Failed to delete job {JobGuid} for direct queue.", jobId);
                            }
                            continue;
                        }
                        
                        if (await SynchronizeJob(jobInfo, accessToken, cancellationToken))
                        {
                            logger.LogDebug("Job {JobGuid} for queue {QueueName} successfully synchronized with JobService", jobId, jobInfo.QueueName);
                            // The flag is cleared only after the server accepts the ticket; if
                            // saving fails the stored copy stays flagged and the ticket may be
                            // sent again on a later run.
                            jobInfo.NeedsSynchronization = false;
                            if (!await jobStore.SaveJobInfo(jobInfo, cancellationToken))
                            {
                                logger.LogError("Failed to update job after it was synchronized");
                            }
                        }
                        else
                        {
                            logger.LogError("Failed to synchronize job {JobGuid} for queue {QueueName}", jobId, jobInfo.QueueName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception, including cancellation inside the loop, ends the run here
                // and is logged, not rethrown.
                logger.LogError(e, "Failed to synchronize jobs");
            }
            finally
            {
                synchronizationLock.Release();
            }
        }

        /// <summary>
        /// Sends the ticket once; on a 401 it fetches a fresh token for the same user and retries
        /// exactly once. Any other HttpOperationException, including one thrown by that retry, is
        /// caught by the outer handler and reported as false.
        /// </summary>
        private async Task<bool> SynchronizeJob(JobInfo jobInfo, string accessToken, CancellationToken cancellationToken)
        {
            try
            {
                try
                {
                    return await SendJobTicket(jobInfo, accessToken, cancellationToken);
                }
                catch (HttpOperationException e) when (e.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    logger.LogInformation("Received unauthorized response from server, trying to request fresh access token.");

                    // true clears the cached token so the retry does not reuse the one the server
                    // just rejected.
                    var apiUser = await authenticationTokenProvider.RetrieveTokenFromClient(jobInfo.ReceivedUserName, true, cancellationToken);
                    accessToken = apiUser?.AccessToken;

                    if (string.IsNullOrEmpty(accessToken))
                    {
                        logger.LogError("Received null or empty access token, cannot synchronize job.");
                        return false;
                    }
                        
                    return await SendJobTicket(jobInfo, accessToken, cancellationToken);
                }
            }
            catch (HttpOperationException e)
            {
                logger.LogError(e, "Job ticket for job with GUID {JobGuid} could not be sent.", jobInfo.Id);
                return false;
            }
        }

        private async Task<bool> SendJobTicket(JobInfo jobInfo, string accessToken, CancellationToken cancellationToken)
        {
            var jobTicket = mapper.Map<JobInfo, JobTicket>(jobInfo);
            // A missing billing code is sent as 0 instead of null.
            jobTicket.OriginBillingCodeId ??= 0;

            logger.LogInformation("Sending print job ticket {@JobTicket}. {LogId}", jobTicket, LogId.PrintJobSending);

            if (await jobService.SendJobTicket(jobTicket, accessToken, cancellationToken))
            {
                logger.LogInformation("Print job ticket for job with GUID {JobGuid} sent {@JobTicket}. {LogId}", jobTicket.JobId, jobTicket, LogId.PrintJobSent);
                return true;
            }

            logger.LogError("Print job ticket could not be sent {JobTicket}.", jobTicket);
            return false;
        }

        /// <summary>
        /// Turns any failure into null, which SynchronizeOfflineJobs treats as a signal to stop the
        /// run.
        /// </summary>
        private async Task<ISet<string>?> GetAllDirectQueueNames(string accessToken, CancellationToken cancellationToken)
        {
            try
            {
                return await jobService.GetAllDirectQueueNames(accessToken, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to obtain direct queue names.");
                return null;
            }
        }
    }
}
