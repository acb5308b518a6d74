using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Extensions.Logging;

namespace Spooler.Client.Lifecycle.Windows
{
    /// <summary>
    /// Launches processes in another user's interactive session by borrowing the token of that
    /// session's explorer.exe. The calling process needs enough privileges to open and duplicate
    /// those tokens.
    /// </summary>
    internal class WindowsProcessLauncher : IWindowsProcessLauncher
    {
        #region Privileges
        private const int SE_PRIVILEGE_ENABLED = 2;
        private const string SE_INCREASE_QUOTA_NAME = "SeIncreaseQuotaPrivilege";

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokPriv1Luid
        {
            public readonly int Count;
            public readonly long Luid;
            public readonly int Attr;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);
        #endregion Privileges

        #region Constants
        private const int TOKEN_ADJUST_PRIVILEGES = 32;
        private const int MAXIMUM_ALLOWED = 0x02000000;
        private const int CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint NORMAL_PRIORITY_CLASS = 0x00000020;
        private const uint CREATE_NEW_CONSOLE = 0x00000010;
        #endregion

        #region Native structs
        private enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous,
            SecurityIdentification,
            SecurityImpersonation,
            SecurityDelegation,
        }

        private enum TOKEN_TYPE
        {
            TokenPrimary = 1,
            TokenImpersonation = 2,
        }

        private struct STARTUPINFO
        {
            public uint cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        private struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public int bInheritHandle;
        }
        #endregion Native structs

        #region Native methods
        [DllImport("kernel32.dll", SetLastError = true)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32.dll")]
        private static extern bool DuplicateTokenEx(
            IntPtr hExistingToken,
            int dwDesiredAccess,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            SECURITY_IMPERSONATION_LEVEL impersonationLevel,
            TOKEN_TYPE dwTokenType,
            ref IntPtr phNewToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(
            IntPtr hToken,
            string lpApplicationName,
            string lpCommandLine,
            ref SECURITY_ATTRIBUTES lpProcessAttributes,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            bool bInheritHandles,
            uint dwCreationFlags,
            IntPtr lpEnvironment,
            string lpCurrentDirectory,
           ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);
        #endregion Native methods

        private readonly ILogger<WindowsProcessLauncher> logger;

        public WindowsProcessLauncher(ILogger<WindowsProcessLauncher> logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Tries to start a process in the interactive session.
        /// </summary>
        /// <param name="session">Interactive session where the process shall be started.</param>
        /// <param name="executablePath">Command to start.</param>
        /// <returns>
        /// Boolean indicates if the process was started successfully.
        /// It doesn't mean that the process stays running. It just says if the process has been started.
        /// </returns>
        public bool TryLaunchProcessInInteractiveSession(IUserSession session, string executablePath)
        {
            // The handle starts as zero so that the finally block has a defined value even when
            // duplication fails. CloseHandle on zero fails, and that failure is only logged.
            IntPtr duplicateToken = IntPtr.Zero;

            try
            {
                if (!DuplicateSessionToken(session, ref duplicateToken))
                {
                    return false;
                }

                // The environment block comes from the explorer token, and the process is created
                // with the duplicated primary token.
                if (!LaunchProcess(executablePath, duplicateToken, session.ExplorerProcessToken))
                {
                    return false;
                }
            }
            finally
            {
                if (!CloseHandle(duplicateToken))
                {
                    LogLastWin32Error("CloseHandle on duplicated token failed but continuing");
                }
            }

            return true;
        }

        /// <summary>
        /// Finds interactive sessions created by users (username is present in session).
        /// </summary>
        /// <returns>Interactive sessions.</returns>
        public IEnumerable<IUserSession> GetInteractiveSessions()
        {
            var userSessions = new List<IUserSession>();

            // Each explorer.exe instance is taken as evidence of a signed-in interactive desktop.
            // Users without a running explorer.exe are not found.
            var allExplorerProcesses = Process.GetProcessesByName("explorer");
            logger.LogDebug($"Found [{allExplorerProcesses.Length}] potential interactive sessions.");
            logger.LogDebug($"Found following instances of process [{"explorer"}]: {string.Join(",", allExplorerProcesses.OrderBy(e => e.SessionId).Select(p => "[" + LogProcess(p) + "]"))}.");

            foreach (var explorerProcess in allExplorerProcesses)
            {
                var loopExplorerProcessToken = IntPtr.Zero;

                // The opened token becomes owned by the UserSession returned from here. Tokens for
                // skipped processes are not closed on this path.
                if (!OpenProcessToken(explorerProcess.Handle, MAXIMUM_ALLOWED, ref loopExplorerProcessToken))
                {
                    LogLastWin32Error($"Unable to open process token for explorer process [{LogProcess(explorerProcess)}], skipping this session.");
                    continue;
                }

                string username;

                try
                {
                    username = new WindowsIdentity(loopExplorerProcessToken).Name;
                }
                catch (Exception e)
                {
                    logger.LogError(e, $"Unable to get username for the explorer process [{LogProcess(explorerProcess)}], skipping this session, native error code [{(e as Win32Exception)?.NativeErrorCode}].");
                    continue;
                }

                // Major version 5 covers XP and Server 2003, and session 0 is accepted there. From
                // Vista on, session 0 is isolated for services and is excluded.
                bool isOsVistaOrNewer = Environment.OSVersion.Version.Major > 5;
                bool isOsWindowsXp = Environment.OSVersion.Version.Major == 5;

                // Interactive sessions have Id > 0.
                // SessionId == 0 is used by services.
                // When running on WinXP session Id can be 0
                if ((isOsVistaOrNewer && explorerProcess.SessionId > 0) || isOsWindowsXp)
                {
                    var userSession = new UserSession
                    {
                        ExplorerProcessToken = loopExplorerProcessToken,
                        Username = username,
                        SessionId = explorerProcess.SessionId,
                    };

                    logger.LogDebug($"Found new interactive session [{userSession}].");

                    userSessions.Add(userSession);
                }
            }

            logger.LogDebug($"Found following interactive sessions: " + string.Join(",", userSessions.Select(s => $"[{s}]")) + ".");

            return userSessions;
        }

        public IEnumerable<int> GetRunningProcessIdsInSession(IUserSession session, string processName)
        {
            // Matching is by process name, without the .exe extension, and by session id. This way
            // only the client instances belonging to this user are returned.
            var runningClients = Process.GetProcessesByName(processName)
                .Where(runningProcess => session.SessionId == runningProcess.SessionId)
                .ToArray();

            var processIds = runningClients.Select(p => p.Id).ToArray();
            if (processIds.Any())
            {
                logger.LogDebug($"Found process [{processName}] in session [{session}] with PID(S) [{string.Join(",", processIds)}].");
            }

            return processIds;
        }

        /// <summary>
        /// Process.GetProcessById throws ArgumentException when no process has that id, so a
        /// process that has already exited is reported as a failure.
        /// </summary>
        public bool StopProcess(int processId)
        {
            try
            {
                var process = Process.GetProcessById(processId);
                if (process is not null)
                {
                    // Kill terminates the process without a graceful shutdown and does not wait
                    // for it to exit.
                    process.Kill();
                    logger.LogDebug($"The process with id {processId} has been stopped");

                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Error occurred during stopping process by id {processId}");
            }

            return false;
        }

        private static string LogProcess(Process explorerProcess) => $"SessionId=[{explorerProcess.SessionId}], PID=[{explorerProcess.Id}]";

        private bool LaunchProcess(
            string executablePath,
            IntPtr duplicateToken,
            IntPtr explorerProcessToken)
        {
            var securityAttributes = default(SECURITY_ATTRIBUTES);

            var threadAttributes = default(SECURITY_ATTRIBUTES);

            var startupInfo = default(STARTUPINFO);
            // CreateProcessAsUser requires cb to equal the struct size. Every other STARTUPINFO
            // field stays zero, which gives the default desktop and window settings.
            startupInfo.cb = (uint)Marshal.SizeOf(startupInfo);

            var environmentBlock = IntPtr.Zero;
            // If no environment block can be created, launching still goes ahead with a null
            // environment, and CREATE_UNICODE_ENVIRONMENT is left off.
            uint creationFlags = NORMAL_PRIORITY_CLASS | CREATE_NEW_CONSOLE;

            if (!CreateEnvironmentBlock(out environmentBlock, explorerProcessToken, true))
            {
                LogLastWin32Error("Unable to create user's environment block");
            }
            else
            {
                // CreateEnvironmentBlock produces a Unicode block, so this flag must accompany it,
                // or the block would be parsed as ANSI.
                creationFlags |= CREATE_UNICODE_ENVIRONMENT;
            }

            if (!CreateProcessAsUser(
                duplicateToken,
                executablePath,
                string.Empty,
                ref securityAttributes,
                ref threadAttributes,
                false,
                creationFlags,
                environmentBlock,
                Path.GetDirectoryName(executablePath),
                ref startupInfo,
                out var processInformation))
            {
                LogLastWin32Error("Unable to launch process");

                // LogLastWin32Error has already read the error. GetLastWin32Error returns the
                // saved value from the failed call, as long as no other P/Invoke with SetLastError
                // has run in between.
                int errorCode = Marshal.GetLastWin32Error();
                // 740 is ERROR_ELEVATION_REQUIRED, which is raised when the target executable
                // demands elevation.
                if (errorCode == 740)
                {
                    logger.LogDebug("Please check the installation as some elevated permissions is required to execute the binaries.");
                }
                return false;
            }

            return true;
        }

        private bool DuplicateSessionToken(
            IUserSession interactiveSession,
            ref IntPtr duplicateToken)
        {
            logger.LogDebug("Duplicating token for user [" + interactiveSession.Username + "].");

            var securityAttributes = default(SECURITY_ATTRIBUTES);

            securityAttributes.nLength = Marshal.SizeOf(securityAttributes);

            // CreateProcessAsUser needs a primary token, so the explorer token, whose type is not
            // assumed, is duplicated as TokenPrimary.
            if (!DuplicateTokenEx(
                interactiveSession.ExplorerProcessToken,
                MAXIMUM_ALLOWED,
                ref securityAttributes,
                SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation,
                TOKEN_TYPE.TokenPrimary,
                ref duplicateToken))
            {
                LogLastWin32Error("Unable to duplicate token");
                return false;
            }

            return true;
        }

        private void LogLastWin32Error(string details)
        {
            int errorCode = Marshal.GetLastWin32Error();
            Exception ex = new Win32Exception(errorCode);

            logger.LogError($"{details}, native error code [{errorCode}], native error message [{ex.Message}].");
        }
    }
}
