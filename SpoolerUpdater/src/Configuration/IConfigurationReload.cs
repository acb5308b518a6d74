/*
 * Contract for awaiting the point where configuration changes have stopped.
 */
using System.Threading.Tasks;

namespace SpoolerUpdater.Configuration
{
  public interface IConfigurationReload
  {
    Task WaitUntilNoMoreChanges();
  }
}
