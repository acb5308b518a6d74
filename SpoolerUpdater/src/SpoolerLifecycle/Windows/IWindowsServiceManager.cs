/*
 * Contract to start or stop a Windows service by name, reporting success.
 */
namespace SpoolerUpdater.SpoolerLifecycle.Windows
{
  public interface IWindowsServiceManager
  {
    bool Start(string serviceName);
    bool Stop(string serviceName);
  }
}
