using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using AxMSTSCLib;
using Microsoft.Win32;
using MSTSCLib;
using Torrovio.RpaService.Common;
using RaltaRix.Security;
using ProcessOwner = System.ValueTuple<System.Security.Principal.WindowsPrincipal, string>;

namespace Torrovio.RpaService.Common
{
    /// <summary>
    /// Windows service communication back channel. UI uses IPC to send login/logout requests.
    /// https://msdn.microsoft.com/en-us/library/system.security.permissions.ipcchannelsecurityproperty(v=vs.110).aspx
    /// </summary>
    public class SessionManager : MarshalByRefObject
    {
        public static readonly string IPC_PORT = "torrovio-session-manager"; // WCF Named Pipes restricts port name to 260 characters. IPC Specs note this but it uses 1024
        public static readonly string SESSION_MANAGER_OBJECT_NAME = "SessionManager"; // Server object name
        public static readonly string REMOTING_ADDRESS = "ipc://" + IPC_PORT + "/" + SESSION_MANAGER_OBJECT_NAME;

        /// <summary>
        /// File name that GetApp looks for in the same directory as the assembly containing this
        /// class.
        /// </summary>
        private const string LOGON_APP = "Torrovio.RpaService.Scheduler.exe";
        /// <summary>
        /// Registry path and value name read by IsSasEnabled to decide whether the service may send
        /// the unlock sequence.
        /// </summary>
        private const string SOFTWARE_SAS_KEY_LOCATION = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
        private const string SOFTWARE_SAS_KEY_NAME = "SoftwareSASGeneration";
        /// <summary>
        /// App setting key whose integer value is the number of seconds LoginRdp sleeps after
        /// creating a new RDP session.
        /// </summary>
        private const string RDP_CREATION_WAIT = "RemoteDesktopSessionCreationWaitTimeSecs";

        // WARNING! The RDP client has a bug. It can be used only once per process and then the application hangs till the RDP connection is closed..
        private readonly Dictionary<string, RdpSessionInfo> mRdpSessionsByOperatorId = new Dictionary<string, RdpSessionInfo>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// One slot, so only one new RDP session is created at a time; it is released exactly once
        /// per acquisition, by whichever of the watcher callback, the failure path or the catch
        /// block first swaps the per-call flag from 1 to 0.
        /// </summary>
        private readonly SemaphoreSlim mRdpAccessControl = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards every read and write of the operator dictionary, because the watcher callback
        /// runs on a different thread from LoginRdp and LogoffRdp.
        /// </summary>
        private readonly object mRdpSessionsLock = new object();

        // The service publishes this class as a single-call remoting object, which remoting creates with no arguments.
        public SessionManager() : this(false)
        {
        }

        public SessionManager(bool discoverExistingSessions)
        {
            // A missing key gives an empty string, which fails TryParse; for example "10" gives a
            // 10 second delay, while "-5", "abc" or a missing key give 0 and a warning.
            string secsVal = AppSettings.Settings.ContainsKey(SessionManager.RDP_CREATION_WAIT) ? AppSettings.Settings[SessionManager.RDP_CREATION_WAIT] : string.Empty;
            if (!int.TryParse(secsVal, out int waitSeconds) || waitSeconds < 0)
            {
                this.RdpSessionWaitTimeSec = 0;
                Loggers.Warn($"App Setting key '{SessionManager.RDP_CREATION_WAIT}' value '{secsVal}' is invalid. Use default value: '{this.RdpSessionWaitTimeSec}'");
            }
            else
            {
                Loggers.Debug($"RPA Service '{SessionManager.RDP_CREATION_WAIT}': '{waitSeconds}'");
                this.RdpSessionWaitTimeSec = waitSeconds;
            }

            if (discoverExistingSessions)
            {
                // Runs during construction, before the instance can be reached by any other
                // thread, so it fills the dictionary without taking the lock.
                DiscoverExistingRuntimeSessions();
            }
        }

        /// <summary>
        /// Zero disables the post-creation sleep in LoginRdp.
        /// </summary>
        private int RdpSessionWaitTimeSec { get; }

        /// <summary>
        /// Returns true once the scheduler is launched, or once a new RDP session's watcher has
        /// stored its session ID; returns false with errorMessage set on a known failure, and
        /// rethrows unexpected exceptions after releasing the watcher and the semaphore.
        /// </summary>
        public bool LoginRdp(string workgroup, string operatorId, int robotIndex, string domain, string userName, System.Security.SecureString password,
            string encryptedCredentials, out string errorMessage)
        {
            if (string.IsNullOrEmpty(operatorId))
            {
                throw new ArgumentNullException(nameof(operatorId));
            }

            errorMessage = null;

            // Set only after the watcher is registered, so the catch block can tell whether there
            // is anything to unsubscribe.
            Action clientLogonWatchUnSubscriber = null;
            // An int rather than a bool so that Interlocked.Exchange can claim the single
            // semaphore release among threads.
            int rdpAccessHeld = 0;
            try
            {
                // With workgroup WG, operator op1, robot index 2 and credentials xyz this gives -w
                // "WG" -o "op1" --robotIndex "2" -e "xyz", and the same string is reused by every
                // launch path below.
                string forwardedArgs = $"-w \"{EscapeArg(workgroup)}\" -o \"{EscapeArg(operatorId)}\" --robotIndex \"{robotIndex}\" -e \"{EscapeArg(encryptedCredentials)}\" ";
                RdpSessionInfo existingRdpSessionInfo;
                bool sessionCached;
                lock (mRdpSessionsLock)
                {
                    // Only the lookup happens under the lock; the slow process searches and
                    // launches that follow run without it.
                    sessionCached = mRdpSessionsByOperatorId.TryGetValue(operatorId, out existingRdpSessionInfo);
                }
                if (sessionCached)
                {
                    // Operator RDP session object already exists, reuse and reconnect as required.
                    Loggers.Info($"{operatorId} - RDP session '{existingRdpSessionInfo.SessionId}' already exists for this operator, will use existing session to start Runtime. Windows user '{existingRdpSessionInfo.WindowsUser}', domain '{existingRdpSessionInfo.WindowsDomain}', robot index '{existingRdpSessionInfo.RobotIndex}', workgroup '{existingRdpSessionInfo.Workgroup}'.");

                    // Get session's logon screen process
                    Process sessionProcess = ProcessHelper.GetLockScreenProcess(false, existingRdpSessionInfo.SessionId) ?? ProcessHelper.GetExplorerProcess(existingRdpSessionInfo.SessionId);
                    // A session that has a lock screen or explorer process can take a scheduler
                    // launch; without either, the cached entry is stale and is torn down so a new
                    // session is created below.
                    if (sessionProcess != null)
                    {
                        Loggers.Info($"{operatorId} - RDP session '{existingRdpSessionInfo.SessionId}' '{sessionProcess.ProcessName}' process found. Process ID '{sessionProcess.Id}', Windows user '{existingRdpSessionInfo.WindowsUser}', domain '{existingRdpSessionInfo.WindowsDomain}', robot index '{existingRdpSessionInfo.RobotIndex}', workgroup '{existingRdpSessionInfo.Workgroup}'.");
                        
                        // Try to launching scheduler using existing RDP session object
                        if (!StartScheduler(true, forwardedArgs, sessionProcess, operatorId))
                        {
                            // LogoffRdp also removes the dictionary entry, so the next login for
                            // this operator starts from scratch.
                            LogoffRdp(operatorId); // clear up this RDP session. this calls back up to destroy.
                            errorMessage = $"Failed to start '{LOGON_APP}' in RDP session for operator '{operatorId}' workgroup '{workgroup}' robot index '{robotIndex}'.";
                            return false;
                        }

                        return true;
                    }

                    // Process not found, we need to recreate RDP session object as we cannot start Scheduler on it
                    Loggers.Info($"{operatorId} - RDP session '{existingRdpSessionInfo.SessionId}' Explorer or LogonUI process not found, will destroy and recreate a new session. Windows user '{existingRdpSessionInfo.WindowsUser}', domain '{existingRdpSessionInfo.WindowsDomain}', robot index '{existingRdpSessionInfo.RobotIndex}', workgroup '{existingRdpSessionInfo.Workgroup}'.");
                    // After this the entry is gone, so the later Add for this operator does not
                    // meet a duplicate key unless another call re-added it in the meantime.
                    LogoffRdp(operatorId); // continue to recreate RDP connection object
                }
                else
                {
                    // There is no pre-cached RDP session object, check if session process (explorer/LockScreen) for Windows user already exists
                    Process sessionProcess = ProcessHelper.GetLockScreenProcess(userName, domain) ?? ProcessHelper.GetExplorerProcess(userName, domain);
                    // Looking up by user and domain finds sessions that were not created by this
                    // instance, such as a console logon or a session left over from a service
                    // restart.
                    if (sessionProcess != null)
                    {
                        // Session process already found, reuse session to start Scheduler
                        int sessionId = sessionProcess.SessionId;
                        Loggers.Info($"{operatorId} - Windows user '{userName}' '{sessionProcess.ProcessName}' process already exists in session '{sessionId}'. Process ID '{sessionProcess.Id}', domain '{domain}', robot index '{robotIndex}', workgroup '{workgroup}'.");

                        // Try to start Scheduler on this process with this token
                        if (!StartScheduler(true, forwardedArgs, sessionProcess, operatorId))
                        {
                            // Session with process may exists due to another library trying to start a new RDP session in parallel
                            // Serialize RDP session creation or check if another Runtime was started for this process to prevent duplicate Runtime errors
                            // Return FALSE, Runtime Register will eventually handle this situation and stop this blocked Runtime
                            errorMessage = $"Failed to start '{LOGON_APP}' using token from existing '{sessionProcess.ProcessName}' process of Windows user '{userName}' Domain '{domain}'. Operator '{operatorId}' workgroup '{workgroup}' robot index '{robotIndex}'.";
                            return false;
                        }

                        // We still need to cache the session ID for this operator to avoid a session process race when starting multiple Runtimes
                        lock (mRdpSessionsLock)
                        {
                            // The indexer overwrites any entry added concurrently; RdpConnection
                            // and RdpForm stay null because this instance owns no RDP client for
                            // the session.
                            mRdpSessionsByOperatorId[operatorId] = new RdpSessionInfo()
                            {
                                SessionId = sessionId,
                                Workgroup = workgroup,
                                WindowsUser = userName,
                                WindowsDomain = domain,
                                RobotIndex = robotIndex
                            };
                        }

                        return true;
                    }
                    // else, no explorer or lock screen process found for user under 'domain' >> so create a new RDP session as below
                }

                // Synchronize RDP session creation, but do not block launching Schedulers
                mRdpAccessControl.Wait();
                // Marks the semaphore as held by this call; from here every exit path must
                // exchange this back to 0 and release at most once.
                rdpAccessHeld = 1;

                // Listen for process that triggers our connection's disclaimer screen to be removed.
                ManualResetEvent completedEvent = new ManualResetEvent(false); // success for OnClientLoginComplete or OnConnected
                ManualResetEvent failedEvent = new ManualResetEvent(false); // failed for OnLoginComplete
                // The main thread sets this after adding the dictionary entry; the watcher waits
                // on it so that it never indexes an operator key that is not there yet.
                ManualResetEvent rdpSessionObjectCreateEvent = new ManualResetEvent(false);
                // The watcher sets this after writing the real session ID, and LoginRdp does not
                // return until then, so callers never see the placeholder ID 0 from a successful
                // return.
                ManualResetEvent rdpSessionObjectWriteEvent = new ManualResetEvent(false);

                // The callback runs when an explorer or LogonUI process appears for this
                // operator's new session; it unblocks the waiting main thread even if a disclaimer
                // screen holds back the RDP login events.
                clientLogonWatchUnSubscriber = ProcessHelper.ListenForExplorerOrLogonuiProcessCreation(operatorId, (newProcId, sessionId) =>
                {
                    Loggers.Info($"{operatorId} - Unblocking in case disclaimer screen is holding us up.");
                    completedEvent.Set(); // so that we unblock main thread to return a valid RDP session oject. 

                    Loggers.Info($"{operatorId} - Waiting for session object creation.");
                    // Blocks the watcher until the main thread has added the entry that the next
                    // lines update.
                    rdpSessionObjectCreateEvent.WaitOne();

                    // Update session id for operator in cache
                    lock (mRdpSessionsLock)
                    {
                        // Replaces the placeholder 0 stored by the main thread with the ID
                        // reported for the new process's session.
                        mRdpSessionsByOperatorId[operatorId].SessionId = sessionId;
                    }
                    Loggers.Info($"{operatorId} - Done storing session id.");
                    // Releases the main thread waiting on rdpSessionObjectWriteEvent, which then
                    // returns while the scheduler launch continues here.
                    rdpSessionObjectWriteEvent.Set();

                    // Unblock waiting for new session creation to proceed
                    if (Interlocked.Exchange(ref rdpAccessHeld, 0) == 1)
                    {
                        // The session now exists, so another operator's RDP creation may proceed;
                        // the exchange keeps the failure path and the catch block from releasing a
                        // second time.
                        mRdpAccessControl.Release();
                    }

                    // Get process instance
                    Process newProcess = Process.GetProcessById(int.Parse(newProcId));
                    Loggers.Info($"{operatorId} - Preparing to start scheduler due to explorer or LogonUI process found.");
                    
                    // Start scheduler
                    if (!StartScheduler(true, forwardedArgs, newProcess, operatorId))
                    {
                        Loggers.Error($"{operatorId} - Successfully created new RDP session '{sessionId}', but '{LOGON_APP}' failed to start. Will destroy session. Windows user '{userName}', domain '{domain}', robot index '{robotIndex}', workgroup '{workgroup}'.");
                        // Destroys the RDP client, logs off the session and removes the entry that
                        // this call just completed.
                        LogoffRdp(operatorId); // clear up this RDP session, this calls back up to destroy.
                    }
                    else
                    {
                        Loggers.Info($"{operatorId} - Successfully created new RDP session '{sessionId}' and updated cached session information. Windows user '{userName}', domain '{domain}', robot index '{robotIndex}', workgroup '{workgroup}'.");
                    }
                });

                // Create RDP session
                Loggers.Info($"{operatorId} - Started creating new RDP session. Windows user '{userName}', domain '{domain}', robot index '{robotIndex}', workgroup '{workgroup}'.");
                // Declared null first so the tuple result can be deconstructed into them; both are
                // kept in the dictionary for later destruction by LogoffRdp.
                AxMsRdpClient9NotSafeForScripting rdpClient = null;
                Form rdpForm = null;
                (rdpClient, rdpForm) = RdpConnectionHelper.CreateRdpConnection("localhost", userName, password, domain,
                    operatorId,
                    completedEvent,
                    failedEvent,
                    new Action<string>(LogoffRdp));
                
                Loggers.Info($"{operatorId} - Waiting for new RDP session creation to finish. Windows user '{userName}', domain '{domain}', robot index '{robotIndex}', workgroup '{workgroup}'.");
                // Index 0 is completedEvent and 1 is failedEvent, matching the array order; if
                // both are already set, WaitAny returns the lowest index, 0, so success wins.
                int eventIndex = WaitHandle.WaitAny(new WaitHandle[] { completedEvent, failedEvent });
                Loggers.Info($"{operatorId} - Done waiting for new RDP session creation to finish. Windows user '{userName}', domain '{domain}', robot index '{robotIndex}', workgroup '{workgroup}'.");

                // The watcher is removed before the connection is destroyed, so a late process
                // creation cannot run the callback for a session that is being discarded.
                if (eventIndex == 1) // failedEvent
                {
                    clientLogonWatchUnSubscriber();
                    RdpConnectionHelper.DestroyRdpConnection(rdpClient, rdpForm);
                    // Clear up RDP access control
                    if (Interlocked.Exchange(ref rdpAccessHeld, 0) == 1)
                    {
                        mRdpAccessControl.Release();
                    }

                    errorMessage = $"Failed to create RDP session for operator '{operatorId}' workgroup '{workgroup}' robot index '{robotIndex}'.";
                    Loggers.Error($"{operatorId} - {errorMessage}");
                    return false;
                }

                // Store session information for future reuse.
                lock (mRdpSessionsLock)
                {
                    // Add rather than the indexer, so an entry created meanwhile by another call
                    // makes this throw ArgumentException, which the catch block handles by cleanup
                    // and rethrow.
                    mRdpSessionsByOperatorId.Add(operatorId, new RdpSessionInfo()
                    {
                        RdpConnection = rdpClient,
                        RdpForm = rdpForm,
                        SessionId = 0, // Session ID will be obtained when watcher is triggered for user process
                        Workgroup = workgroup,
                        WindowsUser = userName,
                        WindowsDomain = domain,
                        RobotIndex = robotIndex
                    });
                }
                Loggers.Info($"{operatorId} - Session object created.");
                // From here the watcher may update SessionId; until it does,
                // GetSessionIdByOperatorId reports null for this operator.
                rdpSessionObjectCreateEvent.Set();
                Loggers.Info($"{operatorId} - Waiting for session id to be stored.");
                // Waits for the watcher even if completedEvent was set by the RDP client's own
                // events, so the session ID is known before returning true.
                rdpSessionObjectWriteEvent.WaitOne();
                Loggers.Info($"{operatorId} - Added initial session information to cache. Windows user '{userName}', domain '{domain}', robot index '{robotIndex}', workgroup '{workgroup}'.");

                // Post RDP session creation delay
                if (this.RdpSessionWaitTimeSec > 0)
                {
                    Loggers.Info($"{operatorId} - Post RDP session creation delay '{this.RdpSessionWaitTimeSec}' seconds...");
                    // For example a setting of 5 sleeps 5000 ms, holding this call but not the
                    // semaphore, which the watcher has already released.
                    Thread.Sleep(this.RdpSessionWaitTimeSec * 1000);
                }

                return true;
            }
            catch
            {
                // Each cleanup is guarded: the unsubscriber is null if the exception came before
                // the watcher was registered, and the exchange skips the release if it already
                // happened.
                clientLogonWatchUnSubscriber?.Invoke();
                if (Interlocked.Exchange(ref rdpAccessHeld, 0) == 1)
                {
                    mRdpAccessControl.Release();
                }
                throw;
            }
        }

        /// <summary>
        /// Destroys current operator's RDP session and clear caches but keeps mapping entry
        /// </summary>
        /// <param name="operatorId"></param>
        public unsafe void LogoffRdp(string operatorId)
        {
            if (string.IsNullOrEmpty(operatorId))
            {
                throw new ArgumentNullException(nameof(operatorId));
            }

            Loggers.Info($"{operatorId} - Started destroying RDP session.");
            RdpSessionInfo rdpSessionInfo;
            lock (mRdpSessionsLock)
            {
                // An unknown operator is a no-op, so calling this twice, or from both the watcher
                // and a failing login, is harmless.
                if (!mRdpSessionsByOperatorId.ContainsKey(operatorId))
                {
                    Loggers.Info($"{operatorId} - RDP session not found for operator.");
                    return;
                }

                rdpSessionInfo = this.mRdpSessionsByOperatorId[operatorId];
            }
            // Runs outside the lock, because destroying the connection and logging off can take a
            // while; entries that were adopted or discovered pass null connection and form.
            RdpConnectionHelper.DestroyRdpConnection(rdpSessionInfo.RdpConnection, rdpSessionInfo.RdpForm);

            // IntPtr.Zero names the local terminal server and bWait makes the call wait for the
            // logoff to finish; a failure here is only logged, so the entry is still removed
            // below.
            try
            {
                // Call Windows API to force logoff session
                InteropHelper.Wtsapi32.WTSLogoffSession(IntPtr.Zero, rdpSessionInfo.SessionId, bWait: true);
            }
            catch(Exception ex)
            {
                Loggers.Warn($"{operatorId} - Exception thrown while logging off session '{rdpSessionInfo.SessionId}' for operator. Windows User '{rdpSessionInfo.WindowsUser}', Domain '{rdpSessionInfo.WindowsDomain}', Robot Index '{rdpSessionInfo.RobotIndex}', Workgroup '{rdpSessionInfo.Workgroup}'. {ex.Message}");
            }

            // Ensure removing entry for operator from cache so next time a new session can be created
            lock (mRdpSessionsLock)
            {
                // Removal comes last so that a concurrent LoginRdp keeps seeing the entry until
                // teardown is done.
                this.mRdpSessionsByOperatorId.Remove(operatorId);
            }

            Loggers.Info($"{operatorId} - RDP session destroyed and cached information removed for operator. Session ID '{rdpSessionInfo.SessionId}', Windows User '{rdpSessionInfo.WindowsUser}', Domain '{rdpSessionInfo.WindowsDomain}', Robot Index '{rdpSessionInfo.RobotIndex}', Workgroup '{rdpSessionInfo.Workgroup}'.");
        }

        /// <summary>
        /// Returns null when the operator has no entry or the entry still holds the placeholder 0
        /// written before the watcher reports the real session; whitespace-only IDs are rejected
        /// here, unlike in LoginRdp.
        /// </summary>
        public int? GetSessionIdByOperatorId(string operatorId)
        {
            if (string.IsNullOrWhiteSpace(operatorId))
            {
                throw new ArgumentNullException(nameof(operatorId));
            }

            lock (mRdpSessionsLock)
            {
                if(!mRdpSessionsByOperatorId.ContainsKey(operatorId) || mRdpSessionsByOperatorId[operatorId].SessionId == 0)
                {
                    return null;
                }

                return mRdpSessionsByOperatorId[operatorId].SessionId;
            }
        }

        /// <summary>
        /// Starts Torrovio.RpaService.Scheduler.exe in the active session.
        /// </summary>
        public void Login()
        {
            // With null extra arguments the scheduler gets only -r, plus --sessionId and -l when
            // those apply.
            StartScheduler(true, null);
        }

        public void Logoff()
        {
            // Starts with -t, and startRuntime false omits -r; the launch targets the active
            // session's explorer or lock screen process because no process is given.
            string args = "-t ";
            StartScheduler(false, args);
        }

        public void Login(string workgroup, string operatorId, string encryptedCredentials)
        {
            if (string.IsNullOrWhiteSpace(encryptedCredentials))
            {
                throw new ArgumentNullException(nameof(encryptedCredentials));
            }

            // Arguments are built in a fixed order; for example credentials abc, workgroup WG and
            // no operator give -e "abc" -w "WG" with a trailing space after each.
            string args = "-e \"" + EscapeArg(encryptedCredentials) + "\" ";
            if (!string.IsNullOrWhiteSpace(workgroup))
            {
                args += "-w \"" + EscapeArg(workgroup) + "\" ";
            }
            if (!string.IsNullOrWhiteSpace(operatorId))
            {
                args += "-o \"" + EscapeArg(operatorId) + "\" ";
            }

            StartScheduler(true, args);
        }

        public void Logoff(string encryptedCredentials, string workgroup, string operatorId = null, bool useCustomShutdownTimeout = false)
        {
            if (string.IsNullOrWhiteSpace(encryptedCredentials))
            {
                throw new ArgumentNullException(nameof(encryptedCredentials));
            }

            // The same as the Login overload but prefixed with -t, with an optional quoted
            // shutdown timeout from the app settings appended last.
            string args = "-t -e \"" + EscapeArg(encryptedCredentials) + "\" ";
            if (!string.IsNullOrWhiteSpace(workgroup))
            {
                args += "-w \"" + EscapeArg(workgroup) + "\" ";
            }
            if (!string.IsNullOrWhiteSpace(operatorId))
            {
                args += "-o \"" + EscapeArg(operatorId) + "\" ";
            }
            if (useCustomShutdownTimeout)
            {
                args += $"--shutdownTimeout \"{AppSettings.ShutdownTimeout}\" ";
            }

            // The operator ID is passed only to prefix log lines; no process is given, so the
            // active session is targeted.
            StartScheduler(false, args, null, operatorId);
        }
        #region Locals

        /// <summary>
        /// Escapes a value for use inside a double-quoted command line argument.
        /// </summary>
        private static string EscapeArg(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Doubles any backslashes just before a quote and escapes the quote itself, following
            // the usual Windows argument rules; a"b becomes a\"b and x\" becomes x\\\".
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Doubles trailing backslashes so they cannot escape the closing quote added by the
            // caller; c:\dir\ becomes c:\dir\\.
            return Regex.Replace(escaped, @"(\\+)$", "$1$1");
        }

        /// <summary>
        /// Precondition:
        /// Windows user RDP session must be connected when calling the scheduler.
        /// </summary>
        /// <param name="startRuntime"></param>
        /// <param name="extraArgs"></param>
        private bool StartScheduler(bool startRuntime, string extraArgs, Process primaryTokenProcess = null, string operatorId = null)
        {          
            // Find app
            string appPath = GetApp();
            // A missing executable is logged and reported as false without trying any process
            // lookups.
            if (string.IsNullOrWhiteSpace(appPath))
            {
                Loggers.Error(operatorId + " - Scheduler application is not found: '" + appPath + "'.");
                return false;
            }

            if (primaryTokenProcess != null)
            {
                Loggers.Debug($"{operatorId} - Requested to launch Scheduler using Process Name '{primaryTokenProcess.ProcessName}', Process ID '{primaryTokenProcess.Id}', Session ID '{primaryTokenProcess.SessionId}'. Will check if process exists.");
            }
            else
            {
                Loggers.Debug($"{operatorId} - Requested to launch Scheduler using active session lock screen or explorer process. Will check if process exists.");
            }

            // For a runtime start in session 3 this becomes -r --sessionId "3" followed by a
            // space; without a process the session ID part is left out.
            string appArgs = startRuntime ? "-r " : string.Empty;
            appArgs = primaryTokenProcess != null ? $"{appArgs}--sessionId \"{primaryTokenProcess.SessionId}\" " : appArgs;
            
            // A null session ID passes through to the helper, which decides which session to
            // check.
            bool screenLocked = LockScreenHelper.IsScreenLocked(primaryTokenProcess?.SessionId);
            if (screenLocked)
            {
                // Session screen is locked, unlock it and get session's logon screen process
                // Check if SAS policy is enabled - without it we cannot unlock screen
                if (!IsSasEnabled())
                {
                    Loggers.Error($"{operatorId} - Service cannot unlock screen. Secure Attention Sequence is disabled for Services in Group Policy. Enable it at \"Local Computer Policy/Computer Configuration/Administrative Templates/Windows Components/Windows Logon Options\".");
                    return false;
                }

                // Sends the unlock sequence and then switches the token source to the session's
                // lock screen process; -l is appended, and the space added at launch keeps it
                // apart from the extra arguments.
                LockScreenHelper.UnlockScreen(false);
                primaryTokenProcess = ProcessHelper.GetLockScreenProcess(false, primaryTokenProcess?.SessionId);
                appArgs += "-l";
            }
            else if (primaryTokenProcess == null)
            {
                // Launch scheduler in active session's environment
                primaryTokenProcess = ProcessHelper.GetExplorerProcess();
            }

            // Without a lock, a caller-given process is used as is; otherwise the active session's
            // explorer process is looked up, and all three fields are logged with null-conditional
            // access in case no process is found.
            Loggers.Debug($"{operatorId} - Launching scheduler using Process Name '{primaryTokenProcess?.ProcessName}', Process ID '{primaryTokenProcess?.Id}', Session ID '{primaryTokenProcess?.SessionId}', Session Screen Locked: '{screenLocked}'.");

            // Explorer or lock screen process found with Windows user's token, now launch scheduler with this token in this session
            bool bResult = ProcessLauncher.LaunchCommand(!screenLocked, primaryTokenProcess, appPath, appArgs + " " + extraArgs); // explorer.exe impersonation
            // The first argument of LaunchCommand is true only when the screen was not locked, so
            // the launch mode differs between explorer and lock screen tokens.
            if(bResult)
            {
                Loggers.Debug($"{operatorId} - Launched scheduler");
            }
            else
            {
                Loggers.Error($"{operatorId} - Failed to launch scheduler");
            }

            // The pause applies on success and failure alike, so every launch path, including each
            // LoginRdp call, takes at least one second.
            System.Threading.Thread.Sleep(1000); // sleep to prevent CPU hitting 100% when service starts many Schedulers
            return bResult;
        }

        /// <summary>
        /// N.B. Service is also exe, Scheduler.exe is the foreground application.
        /// </summary>
        /// <returns></returns>
        private string GetApp()
        {
            // A null directory turns into an empty string, leaving a bare file name that
            // File.Exists resolves against the current directory.
            string appPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.GetType().Assembly.Location) ?? string.Empty, LOGON_APP);
            if (!File.Exists(@appPath))
            {
                return null;
            }

            return appPath;
        }

        private bool IsSasEnabled()
        {
            try
            {
                // Check if SAS policy is enabled - without it we cannot unlock screen
                RegistryKey systemKey = Registry.LocalMachine.OpenSubKey(SOFTWARE_SAS_KEY_LOCATION);
                // A value that is not a DWORD gives null from the as int? cast, which counts as
                // disabled.
                int? sasValue = systemKey.GetValue(SOFTWARE_SAS_KEY_NAME) as int?;
                const int ENABLED = 1;
                const int SERVICES_ONLY = 3;
                // Only values 1 and 3 allow unlocking; any other number, or no value at all,
                // returns false.
                return (sasValue.HasValue && (sasValue.Value == ENABLED || sasValue.Value == SERVICES_ONLY));
            }
            catch(System.Exception ex)
            {
                Loggers.Error("Exception thrown while getting Secure Attention Sequence registry key value, assuming it is enabled for Services.", ex);
                // Any exception, including an absent policy key that leaves systemKey null, is
                // treated as enabled, so the unlock is still attempted.
                return true;
            }
        }

        /// <summary>
        /// This method initializes the existing Runtime sessions cache on service start when App Setting key Service/DiscoverExistingRuntimeSessions is TRUE.
        /// This is useful in a service upgrade scenario, service recovery or debug restart when existing Runtime processes are started but the service is not aware 
        /// of this and is unable to discover RPA session ID by Operator ID to perform required interaction like RaltaRix credentials retrieval for a Runtime using access info file.
        /// </summary>
        private void DiscoverExistingRuntimeSessions()
        {
            Loggers.Info("Begin discovering existing Runtime sessions.");

            // These patterns match the older slash-prefixed argument form and are tried only when
            // the double-dash form gives no usable value.
            Regex opIdRegexBefore56 = new Regex("/operatorId=\"(.*?)\"");
            Regex robotIndexRegexBefore56 = new Regex("/robotIndex=\"(.*?)\"");
            Regex workgroupRegexBefore56 = new Regex("/workgroup=\"(.*?)\"");

            // The lazy group stops at the first closing quote, so --operatorId="op1"
            // --robotIndex="2" yields op1 and 2.
            Regex opIdRegex = new Regex("--operatorId=\"(.*?)\"");
            Regex robotIndexRegex = new Regex("--robotIndex=\"(.*?)\"");
            Regex workgroupRegex = new Regex("--workgroup=\"(.*?)\"");
            try
            {
                // Iterate over all Runtime processes in all sessions and initialize cache
                foreach (Process runtimeProcess in ProcessHelper.GetAllRuntimeProcesses())
                {
                    // Get command line arguments for Runtime process
                    string cmdArgs = ProcessHelper.GetProcessCommandLine(runtimeProcess.Id);

                    if (string.IsNullOrWhiteSpace(cmdArgs))
                    {
                        Loggers.Warn($"Runtime Proc ID '{runtimeProcess.Id}' in session '{runtimeProcess.SessionId}' has empty command line arguments. Will skip this Runtime process.");
                        continue;
                    }

                    // Parse required arguments from command line
                    Match match = opIdRegex.Match(cmdArgs);
                    // With one capture group, Groups.Count is 2 even for a failed match and the
                    // group value is empty, so the emptiness test is what sends the code to the
                    // older pattern.
                    if (match.Groups.Count < 2 || string.IsNullOrWhiteSpace(match.Groups[1].Value))
                    {
                        match = opIdRegexBefore56.Match(cmdArgs);
                        if (match.Groups.Count < 2 || string.IsNullOrWhiteSpace(match.Groups[1].Value))
                        {
                            Loggers.Warn($"Runtime Proc ID '{runtimeProcess.Id}' in session '{runtimeProcess.SessionId}' command line arguments do not contain 'operatorId' parameter or its value is invalid. Will skip this Runtime process.");
                            continue;
                        }
                    }
                    
                    string operatorId = match.Groups[1].Value;

                    match = robotIndexRegex.Match(cmdArgs);
                    // A robot index that is missing or not an integer in both forms skips the
                    // process, because the credential lookup below needs it.
                    if (match.Groups.Count < 2 || !int.TryParse(match.Groups[1].Value, out int robotIndex))
                    {
                        match = robotIndexRegexBefore56.Match(cmdArgs);
                        if (match.Groups.Count < 2 || !int.TryParse(match.Groups[1].Value, out robotIndex))
                        {
                            Loggers.Warn($"Runtime Proc ID '{runtimeProcess.Id}' in session '{runtimeProcess.SessionId}' command line arguments do not contain 'robotIndex' parameter or its value is invalid. Will skip this Runtime process.");
                            continue;
                        }
                    }

                    // The workgroup is optional; when neither form matches it stays null and is
                    // passed to the credential lookup as is.
                    string workgroup = null;
                    match = workgroupRegex.Match(cmdArgs);
                    if (match.Success)
                    {
                        workgroup = match.Groups[1].Value;
                    }
                    else
                    {
                        // Check old workgroup level argument
                        match = workgroupRegexBefore56.Match(cmdArgs);
                        if(match.Success)
                        {
                            workgroup = match.Groups[1].Value;
                        }
                    }

                    // Only the Windows domain and user name are kept; the password and the
                    // remaining output are discarded.
                    CredentialHelper.GetCredentials("WindowsUser", workgroup, robotIndex.ToString(), out string domain,
                        out string username, out System.Security.SecureString _, out string _, false, CredentialParameterType.Multiple);

                    Loggers.Debug($"Successfully discovered Runtime Proc ID '{runtimeProcess.Id}' in session '{runtimeProcess.SessionId}'. Operator ID '{operatorId}', Robot Index '{robotIndex}', Workgroup '{workgroup}', Windows User '{username}', Windows Domain '{domain}'.");

                    // The indexer lets a later process for the same operator overwrite an earlier
                    // one; no RDP connection or form is stored, so LogoffRdp can only log off such
                    // a session by its ID.
                    mRdpSessionsByOperatorId[operatorId] = new RdpSessionInfo()
                    {
                        SessionId = runtimeProcess.SessionId,
                        RobotIndex = robotIndex,
                        Workgroup = workgroup,
                        WindowsDomain = domain,
                        WindowsUser = username
                    };
                }
            }
            catch (Exception ex)
            {
                Loggers.Error("Exception thrown while discovering existing Runtime sessions.", ex);
            }
        }

        /// <summary>
        /// Cache entry per operator; SessionId 0 means the real ID is not yet known, and
        /// RdpConnection and RdpForm are set only for sessions this class created itself.
        /// </summary>
        private class RdpSessionInfo
        {
            public AxMsRdpClient9NotSafeForScripting RdpConnection { get; set; }
            public Form RdpForm { get; set; }
            /// <summary>
            /// Written by LoginRdp, the watcher callback and discovery, and read by LogoffRdp for
            /// WTSLogoffSession and by GetSessionIdByOperatorId.
            /// </summary>
            public int SessionId { get; set; }
            public string Workgroup { get; set; }
            public string WindowsUser { get; set; }
            public string WindowsDomain { get; set; }
            public int RobotIndex { get; set; }
        }
        #endregion
    }
}
