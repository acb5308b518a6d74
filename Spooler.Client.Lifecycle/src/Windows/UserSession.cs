using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Spooler.Client.Lifecycle.Windows
{
    /// <summary>
    /// Represents a user session in Windows.
    /// </summary>
    internal sealed class UserSession : IUserSession
    {
        /// <inheritdoc />
        public IntPtr ExplorerProcessToken { get; set; } = IntPtr.Zero;

        /// <inheritdoc />
        public string Username { get; set; } = null!;

        /// <inheritdoc />
        public int SessionId { get; set; } = default;

        /// <inheritdoc />
        public void Dispose()
        {
            // A zero token means no handle was opened, so there is nothing to close.
            if (ExplorerProcessToken == IntPtr.Zero)
            {
                return;
            }

            CloseHandle(ExplorerProcessToken);
        }

        /// <inheritdoc />
        public override string ToString() => $"SessionId=[{SessionId}], Username=[{Username}]";

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            // Two sessions are equal only if they hold the same token handle value. Two separate
            // lookups of the same user session therefore compare unequal.
            return obj is UserSession e
                && EqualityComparer<IntPtr>.Default.Equals(ExplorerProcessToken, e.ExplorerProcessToken)
                && Username == e.Username
                && SessionId == e.SessionId;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash combines the same three fields that Equals compares, so equal sessions
            // always hash alike.
            int hashCode = 2068617575;
            hashCode = (hashCode * -1521134295) + EqualityComparer<IntPtr>.Default.GetHashCode(ExplorerProcessToken);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Username);
            hashCode = (hashCode * -1521134295) + SessionId.GetHashCode();
            return hashCode;
        }

        [DllImport("kernel32", SetLastError = true)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
