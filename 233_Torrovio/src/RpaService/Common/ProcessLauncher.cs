using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Torrovio.RpaService.Common
{
    /// <summary>
    /// Starts a program in another Windows session with the token of a process running there
    /// (explorer.exe of the signed-in user, or LogonUI.exe when the session is locked).
    /// </summary>
    public static class ProcessLauncher
    {
        private const string DEFAULT_DESKTOP = @"winsta0\default";
        private const string WINLOGON_DESKTOP = @"winsta0\winlogon";

        /// <summary>
        /// Launches the application with the token of the given process, in that process's session.
        /// </summary>
        /// <param name="defaultDesktop">True for the user's desktop; false for the Winlogon desktop of a locked session.</param>
        /// <param name="tokenProcess">The process whose token and session are used.</param>
        /// <param name="appPath">The application to start.</param>
        /// <param name="arguments">Its command line arguments.</param>
        /// <returns>True if the process was created, false otherwise (the reason is logged).</returns>
        public static bool LaunchCommand(bool defaultDesktop, Process tokenProcess, string appPath, string arguments)
        {
            if (tokenProcess == null)
            {
                Loggers.Error($"No process found to take the token from. Cannot launch '{appPath}'.");
                return false;
            }

            IntPtr token = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;
            IntPtr environment = IntPtr.Zero;

            try
            {
                if (!InteropHelper.Advapi32.OpenProcessToken(tokenProcess.Handle, InteropHelper.Advapi32.TOKEN_DUPLICATE | InteropHelper.Advapi32.TOKEN_QUERY, out token))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                if (!InteropHelper.Advapi32.DuplicateTokenEx(token, InteropHelper.Advapi32.MAXIMUM_ALLOWED, IntPtr.Zero,
                    InteropHelper.Advapi32.SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, InteropHelper.Advapi32.TOKEN_TYPE.TokenPrimary, out primaryToken))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                if (!InteropHelper.Userenv.CreateEnvironmentBlock(out environment, primaryToken, false))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                var startupInfo = new InteropHelper.Advapi32.STARTUPINFO()
                {
                    cb = Marshal.SizeOf(typeof(InteropHelper.Advapi32.STARTUPINFO)),
                    lpDesktop = defaultDesktop ? DEFAULT_DESKTOP : WINLOGON_DESKTOP
                };

                string commandLine = $"\"{appPath}\" {arguments}";
                if (!InteropHelper.Advapi32.CreateProcessAsUser(primaryToken, appPath, commandLine, IntPtr.Zero, IntPtr.Zero, false,
                    InteropHelper.Advapi32.CREATE_UNICODE_ENVIRONMENT, environment, Path.GetDirectoryName(appPath), ref startupInfo, out var processInformation))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                Loggers.Debug($"Started '{appPath}' as process ID '{processInformation.dwProcessId}' in session '{tokenProcess.SessionId}'.");
                InteropHelper.Kernel32.CloseHandle(processInformation.hThread);
                InteropHelper.Kernel32.CloseHandle(processInformation.hProcess);
                return true;
            }
            catch (Exception ex)
            {
                Loggers.Error($"Failed to launch '{appPath}' with the token of process ID '{tokenProcess.Id}'.", ex);
                return false;
            }
            finally
            {
                if (environment != IntPtr.Zero)
                    InteropHelper.Userenv.DestroyEnvironmentBlock(environment);

                if (primaryToken != IntPtr.Zero)
                    InteropHelper.Kernel32.CloseHandle(primaryToken);

                if (token != IntPtr.Zero)
                    InteropHelper.Kernel32.CloseHandle(token);
            }
        }
    }
}
