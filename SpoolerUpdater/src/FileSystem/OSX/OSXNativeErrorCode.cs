using System.Runtime.InteropServices;

namespace SpoolerUpdater.FileSystem.OSX
{
  internal static class OSXNativeErrorCode
  {
    /// <summary>
    /// The system's text for an errno value (strerror).
    /// </summary>
    internal static string GetFriendlyMessage(int errorCode) => Marshal.GetPInvokeErrorMessage(errorCode);
  }
}
