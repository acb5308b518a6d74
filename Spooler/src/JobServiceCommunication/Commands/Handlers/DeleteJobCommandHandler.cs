/*
 * Deletes each job ID carried by a delete command from the job store, one at a time. It collects
 * the IDs whose deletion reports false, then logs them and returns false if any failed, or true
 * otherwise.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using WelsaRio.Api.JobService.Models;
using Spooler.JobReception.Store;

namespace Spooler.JobServiceCommunication.Commands.Handlers;

/// <summary>
/// This class handles the delete job command.
/// </summary>
internal class DeleteJobCommandHandler : ICommandHandler<DeleteJobCommand>
{
    private readonly IJobStore jobStore;
    private readonly ILogger<DeleteJobCommandHandler> logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeleteJobCommandHandler"/> class.
    /// </summary>
    public DeleteJobCommandHandler(IJobStore jobStore, ILogger<DeleteJobCommandHandler> logger)
    {
        this.jobStore = jobStore;
        this.logger = logger;
    }

    /// <inheritdoc />
    public async Task<bool> Handle(DeleteJobCommand deleteJobCommand, CancellationToken cancellationToken)
    {
        var jobGuids = deleteJobCommand.JobIds;
        logger.LogInformation(
            "Received delete job command for job guids {JobGuid}",
            jobGuids
        );

        // Failures are gathered instead of ending the loop, so one failed ID never keeps the
        // remaining IDs from being deleted.
        var notDeletedJobGuids = new List<System.Guid>();

        foreach (var jobGuid in jobGuids)
        {
            var deleteResult = await jobStore.Delete(jobGuid, cancellationToken);
            if (!deleteResult)
            {
                notDeletedJobGuids.Add(jobGuid);
            }
        }

        // An empty ID list skips the loop and reaches the success path, returning true.
        if (notDeletedJobGuids.Count > 0)
        {
            logger.LogError("Could not delete all data related to print jobs with IDs {@JobGuids}",
                notDeletedJobGuids);
            // False signals a partial failure to the caller; jobs already deleted in the loop stay
            // deleted.
            return false;
        }

        logger.LogInformation(
            "Print jobs have been successfully deleted"
        );
        return true;
    }
}
