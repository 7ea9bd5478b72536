using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Threading;
using Microsoft.Win32;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Scheduler.Configuration;

namespace Torrovio.RpaService.Scheduler
{
    /// <summary>
    /// Signs a Windows user in on the logon screen (LogonUI) of a session, or unlocks the user's locked
    /// session, by setting and pressing the screen's controls as the scheduler definitions describe them
    /// for this Windows version, edition and kind of user. A set action's value '{UserName}' or
    /// '{Password}' stands for the user's name or password. Failures are logged; the result says whether
    /// the last match set that ran matched.
    /// </summary>
    public class LockScreenLogonProcessor
    {
        private const string USER_NAME_VALUE = "{UserName}";
        private const string PASSWORD_VALUE = "{Password}";
        private const string WINDOWS_VERSION_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string SERVER_INSTALLATION = "Server";

        private readonly SessionConfigurationManager mConfigurationManager = new SessionConfigurationManager();

        /// <summary>
        /// Signs the user in on the logon screen, or unlocks the user's session (after a disclaimer, if shown).
        /// </summary>
        public bool Logon(string userName, SecureString password, int? sessionId)
        {
            return ProcessLogonScreen(userName, password, sessionId, LogonMode.Disclaimer, LogonMode.SignIn, LogonMode.Unlock);
        }

        /// <summary>
        /// Unlocks the user's locked session (after a disclaimer, if shown).
        /// </summary>
        public bool UnlockScreen(string userName, SecureString password, int? sessionId)
        {
            return ProcessLogonScreen(userName, password, sessionId, LogonMode.Disclaimer, LogonMode.Unlock);
        }

        private bool ProcessLogonScreen(string userName, SecureString password, int? sessionId, params LogonMode[] modes)
        {
            try
            {
                mConfigurationManager.LoadConfiguration();

                Process lockScreen = ProcessHelper.GetLockScreenProcess(true, sessionId);
                if (lockScreen == null || lockScreen.MainWindowHandle == IntPtr.Zero)
                {
                    Loggers.Error($"Logon screen of session '{sessionId}' is not found.");
                    return false;
                }

                SessionConfiguration session = FindSession(userName);
                if (session == null)
                {
                    return false;
                }

                if (session.WaitMsecs > 0)
                {
                    Thread.Sleep(session.WaitMsecs);
                }

                bool matched = false;
                foreach (MatchSet matchSet in session.MatchSets.Where(m => m.Enabled && modes.Contains(m.Mode)))
                {
                    if (matchSet.WaitMsecs > 0)
                    {
                        Thread.Sleep(matchSet.WaitMsecs);
                    }

                    matched = Match(matchSet, lockScreen.MainWindowHandle, userName, password);
                    MatchStatus status = matched ? matchSet.OnSuccess : matchSet.OnFailure;
                    Loggers.Debug($"Logon screen - MatchSet '{matchSet.Name}' ({matchSet.Mode}) {(matched ? "matched" : "did not match")}: {status}.");

                    if (status == MatchStatus.Stop)
                    {
                        break;
                    }
                }

                return matched;
            }
            catch (Exception ex)
            {
                Loggers.Error($"Logon screen - failed to sign in '{userName}' in session '{sessionId}'.", ex);
                return false;
            }
        }

        /// <summary>
        /// The first session configuration of this Windows version (major.minor), edition (server or
        /// desktop) and kind of user (local or domain), or null.
        /// </summary>
        private SessionConfiguration FindSession(string userName)
        {
            Version version = Environment.OSVersion.Version;
            SessionType type = SessionType.Desktop;

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(WINDOWS_VERSION_KEY))
            {
                if (key?.GetValue("CurrentMajorVersionNumber") is int major && key.GetValue("CurrentMinorVersionNumber") is int minor)
                {
                    version = new Version(major, minor);
                }
                else if (Version.TryParse(key?.GetValue("CurrentVersion") as string, out Version currentVersion))
                {
                    version = currentVersion;
                }

                if ((key?.GetValue("InstallationType") as string ?? string.Empty).StartsWith(SERVER_INSTALLATION, StringComparison.OrdinalIgnoreCase))
                {
                    type = SessionType.Server;
                }
            }

            string domain = userName.Contains("\\") ? userName.Substring(0, userName.IndexOf('\\')) : string.Empty;
            SessionUserType userType = string.IsNullOrEmpty(domain) || domain.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                ? SessionUserType.Local
                : SessionUserType.Domain;

            SessionConfiguration session = mConfigurationManager.Sessions.FirstOrDefault(s =>
                s.Type == type && s.UserType == userType && s.Versions.Any(v => v.Major == version.Major && v.Minor == version.Minor));

            if (session == null)
            {
                Loggers.Error($"Session configuration - no session is defined for Windows {version.Major}.{version.Minor} {type} with a {userType} user.");
            }

            return session;
        }

        /// <summary>
        /// Finds the match set's controls on the screen in order and does their actions; false when a
        /// control that is not optional is not found.
        /// </summary>
        private static bool Match(MatchSet matchSet, IntPtr window, string userName, SecureString password)
        {
            List<AccessibleInfo> controls = ControlProvider.GetControls(window);

            foreach (MatchControl matchControl in matchSet.MatchControls)
            {
                AccessibleInfo control = controls.FirstOrDefault(c => c.Role == matchControl.Type && c.Name.Equals(matchControl.Name, StringComparison.OrdinalIgnoreCase));
                if (control == null)
                {
                    if (matchControl.Optional)
                    {
                        continue;
                    }

                    Loggers.Debug($"Logon screen - MatchSet '{matchSet.Name}': {matchControl.Type} '{matchControl.Name}' is not found.");
                    return false;
                }

                if (matchControl.Action != null)
                {
                    string value = matchControl.Action.Value == USER_NAME_VALUE ? userName
                        : matchControl.Action.Value == PASSWORD_VALUE ? password?.ToStringExtension()
                        : matchControl.Action.Value;

                    matchControl.Action.DoAction(control, value);

                    if (matchControl.Action.Refresh)
                    {
                        controls = ControlProvider.GetControls(window);
                    }
                }
            }

            return true;
        }
    }
}
