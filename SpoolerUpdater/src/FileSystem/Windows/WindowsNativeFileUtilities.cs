/*
 * Reads and replaces directory symbolic links on Windows through native calls in WindowsNative.
 * ReadLink opens a handle to the link path and asks for the final path name, which follows the
 * link to where it points. TryGetTargetOfLink turns a null or empty result, or any exception, into
 * false. TrySetTargetOfLink moves an existing directory at the link path aside as a backup,
 * creates the new link, and restores the backup if creation fails.
 */
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using System.Text;

namespace SpoolerUpdater.FileSystem.Windows
{
	internal class WindowsNativeFileUtilities: IFileUtilities
	{
		private const uint fileReadEa = 8;
		/// <summary>
		/// Backup semantics is the CreateFile flag needed to open a handle to a directory rather
		/// than a file.
		/// </summary>
		private const uint fileFlagBackupSemantics = 0x02000000;

		private static readonly IntPtr invalidHandleValue = new IntPtr(-1);

		private readonly IFileSystem fileSystem;
		private readonly ILogger<WindowsNativeFileUtilities> logger;

		public WindowsNativeFileUtilities(IFileSystem fileSystem, ILogger<WindowsNativeFileUtilities> logger)
		{
			this.fileSystem = fileSystem;
			this.logger = logger;
		}

		public bool TryGetTargetOfLink(string linkPath, out string? targetPath)
		{
			try
			{
				string? result = ReadLink(linkPath);
				if (string.IsNullOrEmpty(result))
				{
					targetPath = null;
					return false;
				}

				targetPath = result;
				return true;
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "There was an error during symlink resolution.");
				targetPath = null;
				return false;
			}
		}

		public bool TrySetTargetOfLink(string linkPath, string targetPath)
		{
			var linkName = fileSystem.Path.GetFileName(linkPath);
			// The backup sits beside the link, so a link at C:\App\Current is moved to
			// C:\App\Current_backup.
			var backupDirectory = fileSystem.Path.Combine(fileSystem.Path.GetDirectoryName(linkPath), linkName + "_backup");
			bool backupMade = false;
			if (fileSystem.Directory.Exists(linkPath))
			{
				//backup the junction before removing it.
				fileSystem.Directory.Move(linkPath, backupDirectory);
				backupMade = true;
			}

			// Here the link path comes first, with the directory flag, and a zero result means
			// failure.
			if (WindowsNative.CreateSymbolicLink(linkPath, targetPath, WindowsNative.SymbolicLinkFlagDirectory) == 0)
			{
				int errorCode = Marshal.GetLastWin32Error();
				logger.LogError("Could not create symbolic link {SymbolicLink} for target path {TargetPath}. Operation ended with result code {ResultCode}. Restoring backup link.", linkPath, targetPath, errorCode);
				//restore the previous link if the new symbolic link couldn't be created
				if (backupMade)
				{
					fileSystem.Directory.Move(backupDirectory, linkPath);
				}
				return false;
			}

			// Delete backup directory
			if (fileSystem.Directory.Exists(backupDirectory))
			{
				fileSystem.Directory.Delete(backupDirectory);
			}

			return true;
		}

		private string? ReadLink(string path)
		{
			var handle = WindowsNative.CreateFile(path, fileReadEa, FileShare.ReadWrite | FileShare.Delete, IntPtr.Zero, FileMode.Open, fileFlagBackupSemantics, IntPtr.Zero);

			// A failed open throws, which TryGetTargetOfLink catches and reports as false.
			if (handle == invalidHandleValue)
			{
				throw new Win32Exception("Received invalid handle for file.");
			}

			try
			{
				var buffer = new StringBuilder(1024);
				// The buffer holds 1024 characters, and a zero result means failure, which is
				// logged and returned as null.
				if (WindowsNative.GetFinalPathNameByHandle(handle, buffer, 1024, 0) == 0)
				{
					int errorCode = Marshal.GetLastWin32Error();
					logger.LogError("The target of the symlink could not be resolved because of a system erro with error code {ErrorCode}.", errorCode);
					return null;
				}

				return buffer.ToString();
			}
			finally
			{
				// The handle is closed on both the success path and the failure path.
				WindowsNative.CloseHandle(handle);
			}
		}
	}
}
