/*
 * Loopback-only HTTP endpoints that create, delete and list the print queues deployed for a
 * client. Create and delete first fetch the client's access token. They then change the queue
 * through the queue manager, and only if that succeeds do they record the change in the user's
 * queue state with that token. A failure of that state step alone is answered with 202 rather than
 * an error, because the queue itself has already changed. Listing asks only the queue manager and
 * needs no token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using AutoMapper;

using JetBrains.Annotations;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using WelsaRio.Api.Spooler.Models;

using Spooler.Client.Authentication;
using Spooler.Queues.Management;
using Spooler.Queues.State;

namespace Spooler.Api {
    /// <summary>
    /// clientId and username bind from this route template, and delete appends queueName to it.
    /// </summary>
    [Route("clients/{clientId}/users/{username}/deployed-print-queues")]
    [Authorize("IdentityServer")]
    [UsedImplicitly]
    public class QueuesController : ControllerBase {
        private readonly IAuthenticationTokenProvider authenticationTokenProvider;
        private readonly ILogger<QueuesController> logger;
        private readonly IMapper mapper;
        private readonly IQueueManager queueManager;
        private readonly IQueueStateService queueStateService;

        public QueuesController(IQueueManager queueManager, IQueueStateService queueStateService, IAuthenticationTokenProvider authenticationTokenProvider, IMapper mapper, ILogger<QueuesController> logger) {
            this.logger = logger;
            this.queueManager = queueManager;
            this.queueStateService = queueStateService;
            this.authenticationTokenProvider = authenticationTokenProvider;
            this.mapper = mapper;
        }

        [HttpPost]
        [RestrictToLocalhost]
        public async Task<ActionResult> CreateQueue(string clientId, string username, [FromBody] DeployedPrintQueue deployedPrintQueue, CancellationToken cancellationToken) {
            // && binds tighter than ||, so the request is rejected when the queue name is blank,
            // or when a driver is given with a blank name; a null driver passes.
            if (string.IsNullOrWhiteSpace(deployedPrintQueue.QueueName) || deployedPrintQueue.Driver != null && string.IsNullOrWhiteSpace(deployedPrintQueue.Driver.Name)) {
                logger.LogError("Received request is not valid, queueName: [{QueueName}]", deployedPrintQueue.QueueName);
                return BadRequest();
            }

            // A null user or an empty token ends the request with a 400 problem before anything is
            // deployed.
            var apiUser = await authenticationTokenProvider.RetrieveTokenFromClient(clientId, false, cancellationToken);
            var accessToken = apiUser?.AccessToken;
            if (string.IsNullOrEmpty(accessToken)) {
                logger.LogError("Queue will not be created because token for user with username {Username} is invalid", username);
                return Problem("Queue could not be created because received token is invalid", null, 400);
            }

            logger.LogInformation("Received request to create queue {DisplayName}", deployedPrintQueue.DisplayName);

            // The incoming API model is mapped to the descriptor type the queue manager expects.
            var printQueueDescriptor = mapper.Map<PrintQueueDescriptor>(deployedPrintQueue);
            var queueCreated = await queueManager.DeployPrintQueue(clientId, printQueueDescriptor, cancellationToken);
            if (queueCreated) {
                try {
                    // The state is updated only after deployment succeeded, so the queue exists
                    // even if this step fails.
                    var queueStateUpdated = await queueStateService.AddQueue(username, deployedPrintQueue.QueueName, accessToken, cancellationToken);
                    // 201 means the queue was deployed and recorded in the state; 202 means it was
                    // deployed but the state service returned false.
                    return queueStateUpdated ? StatusCode(201) : StatusCode(202);
                } catch (Exception e) {
                    logger.LogError(e, "Queue state service add queue failed.");
                    // An exception here is logged and still answered with 202, since the
                    // deployment is not undone.
                    return StatusCode(202);
                }
            }

            // A failed deployment yields 400 without touching the queue state.
            return BadRequest();
        }

        [HttpDelete("{queueName}")]
        [RestrictToLocalhost]
        public async Task<IActionResult> DeleteQueue(string clientId, string username, string queueName, CancellationToken cancellationToken) {
            var apiUser = await authenticationTokenProvider.RetrieveTokenFromClient(clientId, false, cancellationToken);
            var accessToken = apiUser?.AccessToken;
            if (string.IsNullOrEmpty(accessToken)) {
                logger.LogError("Queue will not be deleted because token for user with username {Username} is invalid", username);
                return Problem("Queue could not be deleted because received token is invalid", null, 400);
            }

            logger.LogInformation("Received request to delete queue {QueueName}", queueName);

            // Checking existence first gives 404 for an unknown queue instead of the 400 for a
            // failed delete.
            var queueExists = await queueManager.IsPrintQueueDeployed(clientId, queueName, cancellationToken);
            if (!queueExists) {
                return NotFound();
            }

            var queueDeleted = await queueManager.DeleteDeployedPrintQueue(clientId, queueName, cancellationToken);
            if (queueDeleted) {
                try {
                    var queueStateUpdated = await queueStateService.DeleteQueue(username, queueName, accessToken, cancellationToken);
                    // A problem with status 202 reports that the queue was removed but the user's
                    // state could not be updated.
                    return queueStateUpdated ? Ok() : Problem("Queue could not be deleted from user's state", null, 202);
                } catch (Exception e) {
                    logger.LogError(e, "Queue state service delete queue failed.");
                    return Problem("Queue could not be deleted from user's state", null, 202);
                }
            }

            return Problem("Queue could not be deleted from user's workstation", null, 400);
        }

        [HttpGet]
        [RestrictToLocalhost]
        public async Task<IActionResult> GetQueues(string clientId, CancellationToken cancellationToken) {
            logger.LogInformation("Received request to retrieve print queues");
            // No token or state lookup is made here; the list comes only from the queue manager.
            IEnumerable<PrintQueueDescriptor> printQueues = await queueManager.GetDeployedPrintQueues(clientId, cancellationToken);
            return Ok(printQueues);
        }
    }
}
