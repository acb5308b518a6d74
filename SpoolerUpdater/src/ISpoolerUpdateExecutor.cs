/*
 * Contract for running a spooler update asynchronously, reporting success.
 */
using System.Threading.Tasks;

namespace SpoolerUpdater
{
  public interface ISpoolerUpdateExecutor
  {
    Task<bool> UpdateSpooler();
  }
}
