/*
 * Internal provider of spooler state: status is fetched asynchronously with cancellation, while
 * details come back synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using WelsaRio.Api.JobService.Models;

namespace Spooler.JobServiceCommunication.StatusReporting
{
    internal interface ISpoolerInfoProvider
    {
        Task<SpoolerStatus> RetrieveCurrentStatus(CancellationToken cancellationToken);
        SpoolerDetails RetrieveDetails();
    }
}
