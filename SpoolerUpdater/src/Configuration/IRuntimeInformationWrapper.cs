/*
 * Platform check behind an interface so callers can substitute it.
 */
namespace SpoolerUpdater.Configuration
{
  public interface IRuntimeInformationWrapper
  {
    bool IsWindowsPlatform();
  }
}
