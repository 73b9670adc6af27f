using IXVEVO.FirmwareInstaller;
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace FirmwareInstaller
{
    /// <summary>
    /// Starts this installer in the user's session when it runs as SYSTEM (from a scheduled task).
    /// </summary>
    public static class ProcessLauncher
    {
        /// <summary>
        /// TOKEN_INFORMATION_CLASS value for TokenLinkedToken, the elevated token paired with the
        /// user's filtered token.
        /// </summary>
        private const int TokenLinkedToken = 19;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x400;

        public static bool IsRunningAsSystem()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return identity.IsSystem;
            }
        }

        /// <summary>
        /// Starts the command line in the active console session with the user's elevated (linked) token.
        /// </summary>
        public static bool LaunchProcessAsActiveUserWithAdminRights(string commandLine)
        {
            Global.Log.TraceIn(commandLine);
            IntPtr userToken = IntPtr.Zero, linkedToken = IntPtr.Zero, environment = IntPtr.Zero;
            bool success = false;
            try
            {
                int length;
                // WTSQueryUserToken works only from SYSTEM and fails when nobody is logged on at
                // the console. Each call runs only when the one before it succeeded.
                if (WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out userToken) &&
                    GetTokenInformation(userToken, TokenLinkedToken, out linkedToken, IntPtr.Size, out length) &&
                    CreateEnvironmentBlock(out environment, linkedToken, false))
                {
                    // winsta0\default is the interactive desktop, so any window the process opens
                    // is visible to the user.
                    STARTUPINFO startupInfo = new STARTUPINFO { lpDesktop = "winsta0\\default" };
                    // cb must hold the structure's size.
                    startupInfo.cb = Marshal.SizeOf(startupInfo);
                    PROCESS_INFORMATION processInfo;
                    success = CreateProcessAsUser(linkedToken, null, commandLine, IntPtr.Zero, IntPtr.Zero, false,
                        CREATE_UNICODE_ENVIRONMENT, environment, null, ref startupInfo, out processInfo);
                    if (success)
                    {
                        // Only the handles are closed here. The new process keeps running.
                        CloseHandle(processInfo.hProcess);
                        CloseHandle(processInfo.hThread);
                    }
                }
                if (!success)
                {
                    // Reports the code left by whichever call above failed.
                    Global.Log.Error("Launch failed, Win32 error " + Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // Runs even after an exception, and frees each item only if it was created.
                if (environment != IntPtr.Zero) DestroyEnvironmentBlock(environment);
                if (linkedToken != IntPtr.Zero) CloseHandle(linkedToken);
                if (userToken != IntPtr.Zero) CloseHandle(userToken);
            }
            Global.Log.TraceOut();
            return success;
        }

        /// <summary>
        /// Field order and the Unicode strings follow the native STARTUPINFOW layout, so the fields
        /// must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr token, int informationClass, out IntPtr information, int length, out int returnLength);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll")]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine,
            IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags,
            IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
