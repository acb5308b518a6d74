/*
 * P/Invoke bindings to readlink and symlink in libSystem. Both return -1 on failure, and
 * SetLastError keeps errno retrievable afterwards.
 */
using System.Runtime.InteropServices;

namespace SpoolerUpdater.FileSystem.OSX
{
  internal static class OSXNative
  {
    [DllImport("libSystem.dylib", EntryPoint = "readlink", SetLastError = true)]
    internal static extern int ReadLink(string path, byte[] buffer, int bufferSize);

    [DllImport("libSystem.dylib", EntryPoint = "symlink", SetLastError = true)]
    internal static extern int CreateSymbolicLink(string targetPath, string linkPath);
  }
}
