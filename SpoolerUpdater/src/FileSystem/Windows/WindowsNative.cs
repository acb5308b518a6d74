using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace SpoolerUpdater.FileSystem.Windows
{
  internal static class WindowsNative
  {
    internal const uint SymbolicLinkFlagDirectory = 1;

    /// <summary>
    /// Returns a BOOLEAN: zero on failure, with the error in GetLastError.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "CreateSymbolicLinkW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern byte CreateSymbolicLink(string linkPath, string targetPath, uint flags);

    [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern IntPtr CreateFile(string fileName, uint desiredAccess, FileShare shareMode,
      IntPtr securityAttributes, FileMode creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

    /// <summary>
    /// Returns the path length, or the required buffer size when the buffer is too small; zero on
    /// failure.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetFinalPathNameByHandleW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern uint GetFinalPathNameByHandle(IntPtr file, StringBuilder filePath, uint filePathSize, uint flags);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool CloseHandle(IntPtr handle);
  }
}
