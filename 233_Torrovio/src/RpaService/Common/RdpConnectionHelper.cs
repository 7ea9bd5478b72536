/*
 * Opens remote desktop sessions by hosting an ActiveX RDP control inside a Windows Forms form that
 * runs on its own STA thread, and tears those sessions down again. The static constructor reads a
 * resolution level from app settings once, which fixes the desktop and form size for every later
 * connection. CreateRdpConnection blocks only until the control exists and Connect has been
 * called. The bot learns whether login succeeded through the completed and error events it passed
 * in. The event handlers and DestroyRdpConnection all end in CleanupRdpConnection, which closes
 * the form, removes it from a shared control-to-form map and calls Application.Exit once that map
 * is empty.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using AxMSTSCLib;
using Torrovio.RpaService.Common;
using Timer = System.Timers.Timer;

namespace Torrovio.RpaService.Common
{
    public static class RdpConnectionHelper
    {
        #region Constants
        /// <summary>
        /// Key looked up in AppSettings.Settings. Its value must parse to a whole-number level from
        /// 1 to 11.
        /// </summary>
        private const string SCREEN_RES = @"RemoteDesktopSessionScreenResolution";

        /// <summary>
        /// Level used when the setting is missing, unparsable or out of range. SetScreenResolution
        /// maps it to 1920x1080.
        /// </summary>
        private const int SCREEN_RES_DEFAULT_LEVEL = 1;

        // This is to make form width and height slightly larger than the resulting desktop width and height, hoping to address black frame issue
        private const int FORM_SIZE_BUFFER = 20;

        /// <summary>
        /// Width and height shared by every connection. Only SetScreenResolution writes them, and
        /// the static constructor calls it once, so all sessions created afterwards get the same
        /// size.
        /// </summary>
        private static (int width, int height) mScreenResolution;
        #endregion
        
        /// <summary>
        /// Maps each RDP control to the form that hosts it. Entries are added in a form's Load
        /// handler and removed by CleanupRdpConnection, both running on the separate form threads.
        /// When the map becomes empty, Application.Exit is called.
        /// </summary>
        private static ConcurrentDictionary<AxMsRdpClient9NotSafeForScripting, Form> mRdpConnectionForms = new ConcurrentDictionary<AxMsRdpClient9NotSafeForScripting, Form>();
        
        static RdpConnectionHelper()
        {
            // A missing key is handled the same way as an invalid value and ends in the default
            // branch.
            var configSettingLevel = AppSettings.Settings.ContainsKey(SCREEN_RES) ? AppSettings.Settings[SCREEN_RES] : string.Empty;
            // Accepts only the levels 1 through 11 that SetScreenResolution maps. For example,
            // "12" or "abc" takes the else branch, logs a warning and uses level 1.
            if (int.TryParse(configSettingLevel, out var configRes) && configRes >= SCREEN_RES_DEFAULT_LEVEL && configRes <= 11)
            {
                Loggers.Debug($"RPA Service '{SCREEN_RES}': '{configRes}'");
                SetScreenResolution(configRes);
            }
            else
            {
                Loggers.Warn($"App Setting key '{SCREEN_RES}' value '{configSettingLevel}' is invalid. Use default value: '{SCREEN_RES_DEFAULT_LEVEL}'");
                SetScreenResolution(SCREEN_RES_DEFAULT_LEVEL);
            }
        }

        /// <summary>
        /// Create a new RDP connection.
        /// </summary>
        /// <param name="server">The server to connect to</param>
        /// <param name="userName">The username used to log in</param>
        /// <param name="password">The password used to log in</param>
        /// <param name="domain">The domain where the server is located</param>
        /// <param name="operatorId">A unique identifier of the user using this connection</param>
        /// <param name="completedEvent">The task completed event of the bot</param>
        /// <param name="errorEvent">The error event of the bot</param>
        /// <param name="disconnectCallback">The callback function to reset the session on disconnect</param>
        /// <returns>A reference to the connection and its parent form</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static (AxMsRdpClient9NotSafeForScripting rdpConnection, Form rdpForm) CreateRdpConnection(string server, string userName, SecureString password, string domain, string operatorId, System.Threading.ManualResetEvent completedEvent, System.Threading.ManualResetEvent errorEvent, Action<string> disconnectCallback)
        {
            // Every argument except operatorId is required. operatorId is only handed to
            // disconnectCallback, so a null value there is not checked.
            if (string.IsNullOrEmpty(server))
                throw new ArgumentNullException(nameof(server));

            if (string.IsNullOrEmpty(userName))
                throw new ArgumentNullException(nameof(userName));

            if (password == null)
                throw new ArgumentNullException(nameof(password));

            if (string.IsNullOrEmpty(domain))
                throw new ArgumentNullException(nameof(domain));

            if (completedEvent == null)
                throw new ArgumentNullException(nameof(completedEvent));

            if (errorEvent == null)
                throw new ArgumentNullException(nameof(errorEvent));

            if (disconnectCallback == null)
                throw new ArgumentNullException(nameof(disconnectCallback));

            // Both locals are assigned on the form thread and read back here only after
            // connectionCreated has been signalled.
            AxMsRdpClient9NotSafeForScripting rdpConnection = null;
            Form rdpForm = null;
            // Signalled inside the form's Load handler right after Connect. Until then the caller
            // waits and cannot receive unset values.
            var connectionCreated = new System.Threading.ManualResetEventSlim(false);

            // Create an STA thread, and add the RDP control to its parent form
            var thread = new System.Threading.Thread(() =>
            {
                // The form is created on the new thread, so that thread owns it and must pump its
                // messages.
                rdpForm = new Form();
                // The form is larger than the session desktop by FORM_SIZE_BUFFER on each axis. At
                // level 1 the form is 1940x1100 around a 1920x1080 desktop.
                rdpForm.Width = mScreenResolution.width + FORM_SIZE_BUFFER;
                rdpForm.Height = mScreenResolution.height + FORM_SIZE_BUFFER;
                // All control setup runs in Load, which fires when Show is called below, after the
                // form's window handle exists.
                rdpForm.Load += (formLoadSender, formLoadEventArgs) =>
                {
                    rdpConnection = new AxMsRdpClient9NotSafeForScripting();
                    rdpForm.Controls.Add(rdpConnection);
                    // The pair is registered before Connect and before any event handler can run,
                    // so CleanupRdpConnection can always find the form from the control.
                    mRdpConnectionForms.TryAdd(rdpConnection, rdpForm);

                    rdpConnection.Dock = System.Windows.Forms.DockStyle.Fill;

                    // Set the desktop size of the session to match the monitor resolution,
                    // or a resolution configured by the user
                    rdpConnection.DesktopWidth = mScreenResolution.width;
                    rdpConnection.DesktopHeight = mScreenResolution.height;

                    // Set up the logon credentials
                    rdpConnection.Server = server;
                    rdpConnection.Domain = domain;
                    rdpConnection.UserName = userName;
                    rdpConnection.AdvancedSettings9.ClearTextPassword = password.ToStringExtension();
                    rdpConnection.AdvancedSettings9.EnableCredSspSupport = true;

                    // Subscribe to the login complete event
                    rdpConnection.OnLoginComplete += (sender, eventArgs) =>
                    {
                        Loggers.Info($"Successfully created RDP connection to server: '{server}', domain: '{domain}', user name: '{userName}'.");
                        // Only signals the bot. The form and session stay open, and nothing is
                        // cleaned up on success.
                        completedEvent.Set();
                    };

                    // Subscribe to the disconnect event
                    rdpConnection.OnDisconnected += (sender, eventArgs) =>
                    {
                        // Get the disconnect reason
                        string reason = rdpConnection.GetErrorDescription((uint)eventArgs.discReason, (uint)rdpConnection.ExtendedDisconnectReason);
                        Loggers.Debug($"RDP session disconnected from server: '{server}', domain: '{domain}', user name: '{userName}', reason code: '{eventArgs.discReason}', extended reason code: '{rdpConnection.ExtendedDisconnectReason}', reason: '{reason}'.");
                        // Every disconnect signals errorEvent first, including one made by the
                        // user.
                        errorEvent.Set();

                        // Only this path calls disconnectCallback. It also cleans up without
                        // logging warnings if the control or its form can no longer be found.
                        if (eventArgs.discReason == 2)
                        {
                            // Disconnected by user
                            // Invoke callback function set by bot
                            disconnectCallback.Invoke(operatorId);
                            // sender is cast back to the control. If the cast fails, null is
                            // passed and no form is given, so the cleanup finds nothing and
                            // returns.
                            CleanupRdpConnection(sender as AxMsRdpClient9NotSafeForScripting, logNullWarningMessage: false);
                        }
                        else
                        {
                            // Code 2055 only adds a specific error log line. Its cleanup is the
                            // same as for any other non-user disconnect.
                            if (eventArgs.discReason == 2055)
                            {
                                Loggers.Error($"Authentication error without Windows Credential dialog popup. Failed to create RDP connection to server: '{server}', domain: '{domain}', user name: '{userName}'.");
                            }
                            CleanupRdpConnection(sender as AxMsRdpClient9NotSafeForScripting, logNullWarningMessage: true);
                        }
                    };

                    // Subscribe to the logon error event
                    rdpConnection.OnLogonError += (sender, eventArgs) =>
                    {
                        if (eventArgs.lError != -2)
                        {
                            // Ignore APIs that output -2 'signal from Winlogon to continue logon process'.
                            Loggers.Error($"Failed to create RDP connection to server: '{server}', domain: '{domain}', user name: '{userName}'. Error code: '{eventArgs.lError}', error message: '{GetLogonErrorMessage(eventArgs.lError)}'.");
                            // Any other logon error is logged with the text from
                            // GetLogonErrorMessage, signals the bot and closes the session.
                            errorEvent.Set();
                            CleanupRdpConnection(sender as AxMsRdpClient9NotSafeForScripting, logNullWarningMessage: true);
                        }
                    };

                    // Subscribe to the fatal error event
                    rdpConnection.OnFatalError += (sender, eventArgs) =>
                    {
                        Loggers.Error($"Fatal error occurred while creating RDP connection to server: '{server}', domain: '{domain}', user name: '{userName}'. Error code: '{eventArgs.errorCode}', error message: '{GetFatalErrorMessage(eventArgs.errorCode)}'.");
                        errorEvent.Set();
                        // A fatal error always ends the session. Its code is translated by
                        // GetFatalErrorMessage for the log.
                        CleanupRdpConnection(sender as AxMsRdpClient9NotSafeForScripting, logNullWarningMessage: true);
                    };

                    // Subscribe to the authentication warning event
                    rdpConnection.OnAuthenticationWarningDisplayed += (sender, eventArgs) =>
                    {
                        Loggers.Error($"Authentication error with Windows Credential dialog popup. Failed to create RDP connection to server: '{server}', domain: '{domain}', user name: '{userName}'.");
                        errorEvent.Set();
                        // Shown warnings are treated as a failed login. The session is closed
                        // instead of waiting for a reply to the dialog.
                        CleanupRdpConnection(sender as AxMsRdpClient9NotSafeForScripting, logNullWarningMessage: true);
                    };

                    // Connect
                    rdpConnection.Connect();

                    // Set after Connect returns, not after login. The login outcome arrives later
                    // through the handlers above.
                    connectionCreated.Set();

                    // Start a new message loop for the parent form
                    System.Windows.Forms.Application.Run(rdpForm);
                };
                // Show raises Load, which runs the setup above and then starts the form's message
                // loop with Application.Run. The thread therefore lives for as long as that loop
                // runs.
                rdpForm.Show();
            });
            // Marked as a background thread, so an open form loop does not keep the process alive.
            thread.IsBackground = true;
            // The ActiveX control and the Windows Forms loop need a single-threaded apartment, and
            // this must be set before Start.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            // Waits with no timeout until the Load handler reaches connectionCreated.Set.
            connectionCreated.Wait();

            // The returned control and form belong to the form thread. The caller gets references,
            // not copies.
            return (rdpConnection, rdpForm);
        }

        /// <summary>
        /// Cleanly close and dispose of the specified RDP session resources
        /// </summary>
        /// <param name="rdpConnection"></param>
        /// <param name="rdpForm"></param>
        public static void DestroyRdpConnection(AxMsRdpClient9NotSafeForScripting rdpConnection, Form rdpForm)
        {
            // Each teardown step is wrapped separately, so an exception in one step is swallowed
            // and the remaining steps still run.
            try
            {
                rdpConnection?.Disconnect();
            }
            catch { }

            // Both objects are passed, so no map lookup is needed. The default
            // logNullWarningMessage of true means a missing map entry is logged as a warning.
            CleanupRdpConnection(rdpConnection, rdpForm);

            try
            {
                // Dispose runs only after cleanup has closed the form and removed the map entry.
                rdpConnection?.Dispose();
            }
            catch { }

            try
            {
                rdpForm?.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Set screen resolution based on the screen resolution setting level in the config.
        /// </summary>
        /// <param name="level">Screen resolution level. The higher the level, the lower the resolution and quality.</param>
        private static void SetScreenResolution(int level)
        {
            // Any value outside 1 to 11 falls through to the default case. The static constructor
            // already limits its input to that range. For example, level 6 gives 1366x768, so
            // forms become 1386x788.
            switch (level)
            {
                case 1:
                default:
                    mScreenResolution = (1920, 1080);
                    break;
                case 2:
                    mScreenResolution = (1680, 1050);
                    break;
                case 3:
                    mScreenResolution = (1600, 900);
                    break;
                case 4:
                    mScreenResolution = (1440, 900);
                    break;
                case 5:
                    mScreenResolution = (1400, 1050);
                    break;
                case 6:
                    mScreenResolution = (1366, 768);
                    break;
                case 7:
                    mScreenResolution = (1360, 768);
                    break;
                case 8:
                    mScreenResolution = (1280, 1024);
                    break;
                case 9:
                    mScreenResolution = (1280, 800);
                    break;
                case 10:
                    mScreenResolution = (1024, 768);
                    break;
                case 11:
                    mScreenResolution = (800, 600);
                    break;
            }

            // Logged once from the static constructor, because nothing else calls this method.
            Loggers.Info($"RDP sessions screen resolution will be set to {mScreenResolution.width}x{mScreenResolution.height} .");
        }
        
        /// <summary>
        /// Translates OnLogonError codes into text used only in the error log. Unlisted codes get a
        /// generic message. The -2 entry is never reached from the handler, because that code is
        /// filtered out before the call.
        /// </summary>
        private static string GetLogonErrorMessage(int errorCode)
        {
            switch (errorCode)
            {
                case -5:
                    return "Winlogon is displaying the session contention dialog box.";
                case -2:
                    return "Winlogon is continuing with the logon process.";
                case -3:
                    return "Winlogon is ending silently.";
                case -6:
                    return "Winlogon is displaying the no permissions dialog box.";
                case -7:
                    return "Winlogon is displaying the disconnect refused dialog box.";
                case -4:
                    return "Winlogon is displaying the reconnect dialog box.";
                case -1073741715:
                    return "The attempted logon is not valid. This is due to either an incorrect user name or incorrect authentication information.";
                case -1073741714:
                    return "The user name and authentication information are valid, but authentication was blocked due to restrictions on the user account, such as time-of-day restrictions.";
                case -1:
                    return "The user access has been denied.";
                case 0:
                    return "The logon failed because the logon credentials are not valid.";
                case 2:
                    return "Another logon or post-logon error occurred. The remote desktop client displays a logon screen to the user.";
                case 1:
                    return "The password has expired. Please update your password to continue logging on.";
                case 3:
                    return "The remote desktop client displays a dialog box that contains important information for the user.";
                case -1073741276:
                    return "The password has expired. The user must update their password to continue logging on.";
                default:
                    return "An unknown error occured.";
            }
        }
        /// <summary>
        /// Translates OnFatalError codes into text used only in the error log. Codes not listed
        /// here get a generic message.
        /// </summary>
        private static string GetFatalErrorMessage(int errorCode)
        {
            switch (errorCode)
            {
                case 0:
                    return "An unknown error has occurred.";
                case 1:
                    return "Internal error code 1.";
                case 2:
                    return "An out-of-memory error has occurred.";
                case 3:
                    return "A window-creation error has occurred.";
                case 4:
                    return "Internal error code 2.";
                case 5:
                    return "Internal error code 3. This is not a valid state.";
                case 6:
                    return "Internal error code 4.";
                case 7:
                    return "An unrecoverable error has occurred during client connection.";
                case 100:
                    return "Winsock initialization error.";
                default:
                    return "An unknown error.";
            }
        }

        /// <summary>
        /// Tries to cleanup the rdp connection and its associated form
        /// </summary>
        /// <param name="knownRdpConnection">Optional param that removes the need to know the associated connection</param>
        /// <param name="knownRdpForm">Optional param that removes the need to know the associated form</param>
        /// <param name="logNullWarningMessage">Optionally log a warning message if the rdp connection is null on idenitifcation. Useful for debug.</param>
        private static void CleanupRdpConnection(AxMsRdpClient9NotSafeForScripting knownRdpConnection, Form knownRdpForm = null, bool logNullWarningMessage = true)
        {
            // Prefix added to every log line from this method so its messages can be told apart.
            var cLoggingPrepend = $"{nameof(RdpConnectionHelper)}.{nameof(CleanupRdpConnection)}";

            // Fills in whichever of the control or the form was not supplied, using the shared
            // map.
            GetRdpConnectionDetails(knownRdpConnection, knownRdpForm, out var rdpConnection, out var rdpForm);

            // Happens when neither argument is known, or when only a form was given and it is not
            // in the map.
            if (rdpConnection == null)
            {
                if (logNullWarningMessage)
                {
                    Loggers.Warn($"{cLoggingPrepend}: Rdp Connection is null");
                }
                return;
            }

            // A missing form means the control is not in the map, for example after an earlier
            // cleanup removed it. Returning here skips the close and the empty-map check, so
            // Application.Exit is not called again.
            if (rdpForm == null)
            {
                if (logNullWarningMessage)
                {
                    Loggers.Warn($"{cLoggingPrepend}: Could not find the associated rdp form");
                }
                return;
            }

            Loggers.Debug($"{cLoggingPrepend}: Closing rdp connection form");
            try
            {
                // Runs on the caller's thread. From the event handlers this is the form's own
                // thread, while DestroyRdpConnection may call it from elsewhere.
                rdpForm.Close();
                Loggers.Debug($"{cLoggingPrepend}: Rdp Form closed successfully");
            }
            catch (Exception e)
            {
                Loggers.Error($"{cLoggingPrepend}: Error closing form", e);
                //If the form failed to close, then the message loop for that session has probably stalled,
                //indicating that it is not being used and can be removed
            }
            finally
            {
                // Remove it from the collection, and exit the execution context if this was the last one
                if (!mRdpConnectionForms.TryRemove(rdpConnection, out _))
                {
                    // A failed removal is only logged. This happens when the entry was never added
                    // or has already been removed.
                    Loggers.Debug($"{cLoggingPrepend}: Failed to remove rdp connection from the collection");
                }

                // Checked after every cleanup that gets this far, so Exit runs only when the last
                // registered session is gone.
                if (mRdpConnectionForms.IsEmpty)
                {
                    // Close the current execution context, which will allow the parent thread to continue execution.
                    // Closing the context does not require a valid reference to any form.
                    // This call will also close the bot progress window which may have been inadvertantly overlapping the RDP sessions' parent forms
                    Loggers.Debug($"{cLoggingPrepend}: All RDP session forms have been closed");
                    System.Windows.Forms.Application.Exit();
                }
            }
        }

        /// <summary>
        /// Safely tries to get the rdp connection and its form from the collection or as an actual proper type
        /// </summary>
        /// <param name="knownRdpConnection">Optional param that removes the need to know the associated connection</param>
        /// <param name="knownRdpForm">Optional param that removes the need to know the associated form</param>
        /// <param name="rdpConnection">The linked AxRDP connection</param>
        /// <param name="rdpForm">The linked windows form</param>
        private static void GetRdpConnectionDetails(AxMsRdpClient9NotSafeForScripting knownRdpConnection, Form knownRdpForm, out AxMsRdpClient9NotSafeForScripting rdpConnection, out Form rdpForm)
        {
            // Supplied values are kept as they are, and lookups fill in only a missing one. If
            // both are supplied, they are not checked against each other.
            rdpConnection = knownRdpConnection;
            rdpForm = knownRdpForm;

            if (rdpConnection == null)
            {
                if(rdpForm != null)
                {
                    // Reverse lookup scans the whole map. If no entry matches, FirstOrDefault
                    // yields a default pair whose Key is null.
                    rdpConnection = mRdpConnectionForms.FirstOrDefault(c => c.Value == knownRdpForm).Key;
                }
            }

            // Runs after the reverse lookup, so a control just found from the form is not looked
            // up again here because rdpForm is already set.
            if(rdpForm == null)
            {
                if(rdpConnection != null)
                {
                    // TryGetValue sets rdpForm to null when the control is not in the map.
                    mRdpConnectionForms.TryGetValue(rdpConnection, out rdpForm);
                }
            }
        }
    }
}
