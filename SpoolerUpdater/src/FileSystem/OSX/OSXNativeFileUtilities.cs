/*
 * Reads and replaces directory symbolic links on macOS through native calls in OSXNative.
 * TryGetTargetOfLink wraps ReadLink and turns a null or empty result, or any exception, into false
 * with a null target. TrySetTargetOfLink requires the target directory to exist, removes any
 * directory at the link path, then creates the link. Native failures are logged with the code from
 * Marshal.GetLastWin32Error and its text from OSXNativeErrorCode.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Buffers;
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using System.Text;

namespace SpoolerUpdater.FileSystem.OSX
{
	internal class OSXNativeFileUtilities: IFileUtilities
	{
		private readonly IFileSystem fileSystem;
		private readonly ILogger<OSXNativeFileUtilities> logger;

		public OSXNativeFileUtilities(IFileSystem fileSystem, ILogger<OSXNativeFileUtilities> logger)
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
			if (!fileSystem.Directory.Exists(targetPath))
			{
				logger.LogDebug("The target directory {TargetDirectory} does not exist", targetPath);
				return false;
			}
			if (fileSystem.Directory.Exists(linkPath))
			{
				logger.LogDebug("Link at {LinkPath} already existed, deleting.", linkPath);
				// This delete is not recursive, and any exception from it is not caught in this
				// method, so it reaches the caller.
				fileSystem.Directory.Delete(linkPath);
			}

			// The target comes first and the link path second, the reverse of the Windows
			// implementation; a negative result means failure.
			if (OSXNative.CreateSymbolicLink(targetPath, linkPath) < 0)
			{
				var errorCode = Marshal.GetLastWin32Error();
				logger.LogError("Symlink could not be created due to a system error with error code {ErrorCode} and message {ErrorMessage}.", errorCode, OSXNativeErrorCode.GetFriendlyMessage(errorCode));
				return false;
			}

			return true;
		}

		private string? ReadLink(string path)
		{
			var bufferSize = 256;
			while (true)
			{
				var buffer = ArrayPool<byte>.Shared.Rent(bufferSize);
				try
				{
					int result = OSXNative.ReadLink(path, buffer, buffer.Length);
					if (result < 0)
					{
						var errorCode = Marshal.GetLastWin32Error();
						logger.LogError("The target of the symlink could not be resolved because of a system erro with error code {ErrorCode} and message {ErrorMessage}.", errorCode, OSXNativeErrorCode.GetFriendlyMessage(errorCode));
						return null;
					}

					// A result equal to the buffer length may mean the path was cut off, so only a
					// shorter result counts as complete. The bytes are decoded as UTF-8 using
					// exactly the returned count.
					if (result < buffer.Length)
					{
						return Encoding.UTF8.GetString(buffer, 0, result);
					}
				}
				finally
				{
					ArrayPool<byte>.Shared.Return(buffer);
				}

				// This grows the buffer and retries. A 300-byte target fills a 256-byte buffer, so
				// the next pass rents at least 512 bytes and succeeds. Rent may hand out a larger
				// array, which is why buffer.Length, not bufferSize, is passed and compared.
				bufferSize *= 2;
			}
		}
	}
}
