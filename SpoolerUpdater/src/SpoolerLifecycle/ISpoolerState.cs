/*
 * Contract asking, with cancellation, whether the spooler runs on a port.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SpoolerUpdater.SpoolerLifecycle
{
  public interface ISpoolerState
  {
    Task<bool> IsRunning(int spoolerPort, CancellationToken token);
  }
}
