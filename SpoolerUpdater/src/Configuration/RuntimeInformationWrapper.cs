/*
 * Implements the platform check by asking RuntimeInformation whether the current operating system
 * is Windows.
 */
using System.Runtime.InteropServices;

namespace SpoolerUpdater.Configuration
{
  public class RuntimeInformationWrapper : IRuntimeInformationWrapper
  {
    public bool IsWindowsPlatform()
    {
      return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    }
  }
}
