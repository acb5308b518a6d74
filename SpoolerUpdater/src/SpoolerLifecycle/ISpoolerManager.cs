/*
 * Contract to start and stop the spooler, each reporting success.
 */
namespace SpoolerUpdater.SpoolerLifecycle
{
  public interface ISpoolerManager
  {
    bool StartSpooler();
    bool StopSpooler();
  }
}
