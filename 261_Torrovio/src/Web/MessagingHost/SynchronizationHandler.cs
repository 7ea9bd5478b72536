/*
 * Coordinates when, and under which infix name, browser synchronization starts, with optional
 * multi-profile support. Start records the legacy infix name, launches a background monitor thread
 * and, once it runs, queues OnSynchHandlerEvent on the event dispatch thread; profile
 * notifications and profile-support changes queue that event again. The monitor thread waits on a
 * named event and then on a named mutex opened by name, and after briefly holding the mutex
 * decides from a 500 ms wait whether profile support is on. OnSynchHandlerEvent then starts
 * synchronization under the legacy name or a per-profile name, and in the latter case posts the
 * profile connection data over RPC.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Service;
using Torrovio.Interop;

namespace Torrovio.Web.MessagingHost
{
    public class SynchronizationHandler
    {
        private const string ClassName = nameof(SynchronizationHandler);
        private const string PROFILE_ENABLED_THREAD_NAME = "Profile Enabled Thread";
        private const int THREAD_START_WAIT_TIMEOUT_MS = 5000;    // Timeout in mSec for starting the monitor thread
        private const int MULTIPROFILE_ENABLE_TIMEOUT = 500;      // Timeout in mSec for profile sharing to be enabled after receiving a notification

        /// <summary>
        /// Set by the monitor thread as its first step; Start waits on it so the first event is
        /// queued only once the thread can receive notifications.
        /// </summary>
        private readonly AutoResetEvent mThreadStarted = new AutoResetEvent(false);
        /// <summary>
        /// Auto-reset, so one Stop releases a single wait in the monitor loop, which then breaks
        /// out.
        /// </summary>
        private readonly AutoResetEvent mExitWaitHandle = new AutoResetEvent(false);

        private Thread mSynchHandlerThread;
        private readonly VirtualControlMessageHandler mVirtualControlMessageHandler;
        /// <summary>
        /// Infix name passed to Start, and the base from which the per-profile name is derived.
        /// </summary>
        private string mLegacyInfixName;
        private string mExtensionId;
        /// <summary>
        /// Built once by SetProfileConnectionData and then kept; null while neither an extension id
        /// nor an Electron process id is known.
        /// </summary>
        private ProfileConnectionData mProfileConnectionData;
        /// <summary>
        /// Written on the monitor thread through OnProfileSupportedChange and read in
        /// OnSynchHandlerEvent on the dispatch thread.
        /// </summary>
        private bool mIsProfileSupported;

        public SynchronizationHandler(VirtualControlMessageHandler virtualControlMessageHandler)
        {
            mVirtualControlMessageHandler = virtualControlMessageHandler;
        }

        public void Start(string infixName)
        {
            const string methodName = ClassName + ".Start";
            mLegacyInfixName = infixName;
            MessagingHost.Instance.InfixName = infixName;

            mSynchHandlerThread = new Thread(ProfileEnabledMonitorProc)
            {
                Name = PROFILE_ENABLED_THREAD_NAME,
                IsBackground = true
            };

            mSynchHandlerThread.Start();

            // Wait for the monitor thread to start before assigning the infix name...
            if (!mThreadStarted.WaitOne(THREAD_START_WAIT_TIMEOUT_MS))
            {
                Tracing.TraceError(methodName, $"Thread {mSynchHandlerThread.Name} failed to start within {THREAD_START_WAIT_TIMEOUT_MS} ms");
                // On timeout the first synch event is not queued from here; a later profile
                // notification can still queue it.
                return;
            }

            Tracing.TraceInfo(methodName, "Thread " + mSynchHandlerThread.Name + " started");
            BeginInvokeOnSynchHandlerEvent();
        }

        public void Stop()
        {
            // Ends the monitor loop and stops the underlying synchronization.
            mExitWaitHandle.Set();
            mVirtualControlMessageHandler.BrowserMessagingHostSynchronization.Stop();
        }

        /// <summary>
        /// For ext with multi profile support, message to start needs comes from
        /// the extension, the handler starts if it receives such message
        /// </summary>
        /// <param name="extensionId"></param>
        public void HandleProfileNotification(string extensionId)
        {
            // The id lets SetProfileConnectionData look up profile data, but only if that data has
            // not been built yet.
            mExtensionId = extensionId;
            BeginInvokeOnSynchHandlerEvent();
        }

        public void OnSynchHandlerEvent()
        {
            const string methodName = ClassName + ".OnSynchHandlerEvent";

            Tracing.TraceInfo(methodName,
                $"Profile supported = {mIsProfileSupported}, Connection data = {(mProfileConnectionData == null ? "null" : "non-null")}, " +
                $"Extension Id = {mExtensionId}, Electron process ID = {MessagingHost.Instance.ElectronProcessId}, Legacy infix name = {mLegacyInfixName}");

            // Start the raw underlying synch now so that the MH receives its VC hint, if it doesn't already have one...
            if (String.IsNullOrEmpty(mVirtualControlMessageHandler.BrowserMessagingHostSynchronization.InfixName))
            {
                mVirtualControlMessageHandler.BrowserMessagingHostSynchronization.Start(mLegacyInfixName);
            }

            SetProfileConnectionData();
            // Profile mode needs both the monitor's signal and connection data, e.g. an Electron
            // host with a process id but no profile event still uses the legacy name.
            bool useProfileEvent = mIsProfileSupported && (mProfileConnectionData != null);

            // Dont need to stop synch before assigning new infix name - deferred till it runs
            var infixName = useProfileEvent ? MultiProfileHelper.GetProfileInfixName(mLegacyInfixName, mProfileConnectionData.Hwnd) : mLegacyInfixName;

            // Specifying new infix name causes Synch to change name but does not synchronize until Start is called
            MessagingHost.Instance.InfixName = infixName;
            bool synchStarted = mVirtualControlMessageHandler.BrowserMessagingHostSynchronization.Start(infixName);

            Tracing.TraceInfo(methodName, $"Infix name = {infixName}, Synch started  = {synchStarted}");

            // Connection data is posted only when profile mode was chosen and synchronization
            // actually started.
            if (useProfileEvent & synchStarted)
            {
                SendProfileConnectionData();
            }
        }

        private void SetProfileConnectionData()
        {
            const string methodName = ClassName + ".SetProfileConnectionData";

            // This is not initialized yet
            if (mProfileConnectionData == null)
            {
                // An extension id takes precedence over an Electron process id; with neither, the
                // data stays null and the next event tries again.
                if (mExtensionId != null)
                {
                    mProfileConnectionData = ProfileFinder.GetProfileConnectionData(mExtensionId);
                    // The window handle always comes from the synchronization object, replacing
                    // whatever ProfileFinder returned.
                    mProfileConnectionData.Hwnd = mVirtualControlMessageHandler.BrowserMessagingHostSynchronization.Handle;
                }
                else if (MessagingHost.Instance.ElectronProcessId != 0)
                {
                    mProfileConnectionData = new ProfileConnectionData(mVirtualControlMessageHandler.BrowserMessagingHostSynchronization.Handle, MessagingHost.Instance.ElectronProcessId, string.Empty, UserDataLocationInfo.LocalAppData, string.Empty);
                }

                if (mProfileConnectionData != null)
                {
                    Tracing.TraceInfo(methodName, $"Profile Connection Data = {mProfileConnectionData}");
                }
            }
        }

        private void BeginInvokeOnSynchHandlerEvent()
        {
            // Queue in Message on Main Thread
            mVirtualControlMessageHandler.EventDispatchThread.FireSynchHandlerEvent();
        }

        /// <summary>
        /// When profile support is available, this method will be called when state of profile support changes on window focus.
        /// Window is focused and profile support is available or was just lost
        /// </summary>
        private void OnProfileSupportedChange(bool isProfileSupported)
        {
            const string methodName = ClassName + ".OnProfileSupportedChange";

            Tracing.TraceInfo(methodName, $"Profile support changed from {mIsProfileSupported} to {isProfileSupported}");
            // Every change queues a new synch event so the infix name is recomputed.
            mIsProfileSupported = isProfileSupported;
            BeginInvokeOnSynchHandlerEvent();
        }

        // This thread waits for multi profile event from the extension
        // then waits for an acquiring the mutex from the extension to
        // setup profile connection data.  
        private void ProfileEnabledMonitorProc()
        {
            const string methodName = ClassName + ".ProfileEnabledMonitorProc";
            mThreadStarted.Set();
            Tracing.TraceInfo(methodName, "Starting");

            BrowserType browserType = MessagingHost.Instance.BrowserType;
            // Event and mutex names depend on the browser type, which is read once when the thread
            // starts.
            string eventName = MultiProfileHelper.GetProfileEventName(browserType);
            string mutexName = MultiProfileHelper.GetProfileMutexName(browserType);

            // Opened or created by name as manual-reset, so it stays signalled until reset here;
            // without the resets WaitAny would return again at once.
            EventWaitHandle profileNotificationWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
            Mutex mutex = null;

            while (true)
            {
                try
                {
                    // Wait for an exit signal or a signal from the extension that
                    // profile support is available, then acquire the mutex
                    if (WaitHandle.WaitAny(new WaitHandle[] { mExitWaitHandle, profileNotificationWaitHandle }) == 0)
                    {
                        break;
                    }

                    OnProfileSupportedChange(true);

                    // Always use OpenExisting, since that is what the extension creates this mutex
                    mutex = Mutex.OpenExisting(mutexName);
                    // Blocks until this thread owns the mutex or Stop is called.
                    if (WaitHandle.WaitAny(new WaitHandle[] { mExitWaitHandle, mutex }) == 0)
                    {
                        break;
                    }

                    // Now that we have the mutex, look for the notification event, notificationEvent kept in same
                    // scope as mutex so that if the events wait timeout elapses, we can re-wait on the mutex
                    // instead of having to re-open the mutexname which will no longer be valid
                    OnMutexAcquired(mutex, profileNotificationWaitHandle);
                }
                catch (AbandonedMutexException)
                {
                    // This means the extension released the mutex without setting the event
                    // with our PID and the mutex is now acquired by us.  Proceed as though
                    // the profile event had been set and we acquired the mutex...
                    OnMutexAcquired(mutex, profileNotificationWaitHandle);
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    // The extension's mutex does not exist, so wait for the next notification
                    Tracing.TraceInfo(methodName, $"Mutex {mutexName} does not exist");
                    // Reset so the next WaitAny waits for a fresh notification instead of spinning
                    // on the still-set event.
                    profileNotificationWaitHandle.Reset();
                }
                finally
                {
                    // Disposes the mutex handle this pass opened, whether the pass ended normally
                    // or through one of the handled exceptions.
                    if (mutex != null)
                    {
                        mutex.Dispose();
                        mutex = null;
                    }
                }
            }

            Tracing.TraceInfo(methodName, "Exiting");
        }

        // This is called by the monitor proc above when we have grabbed to
        // the mutex that the extension created
        private void OnMutexAcquired(Mutex mutex, EventWaitHandle waitHandle)
        {
            const string methodName = ClassName + ".OnMutexAcquired";

            // Release the mutex, as quickly as possible, since the extension will be blocking
            // until it gets it
            mutex?.ReleaseMutex();
            mutex?.Dispose();
            mutex = null;

            // Wait, at most, MULTIPROFILE_ENABLE_TIMEOUT milli-seconds for
            // the event to be set by the extension.  If it is not set, profiling
            // is not enabled (for MH restarts, this wait will generally
            // always timeout since we start the handler on first window focus)
            waitHandle.Reset();
            Tracing.TraceInfo(methodName, $"Waiting up to {MULTIPROFILE_ENABLE_TIMEOUT}ms for multi-profile event to be set");
            if (!waitHandle.WaitOne(MULTIPROFILE_ENABLE_TIMEOUT))
            {
                Tracing.TraceInfo(methodName, "Timed out waiting for multi-profile event to be set");
                // A timeout turns profile support off and queues a synch event, so the legacy
                // infix name is used again.
                OnProfileSupportedChange(false);
                return;
            }

            Tracing.TraceInfo(methodName, "Multi-profile event was set, continuing with multi-profile support");
        }

        private void SendProfileConnectionData()
        {
            const string methodName = nameof(SynchronizationHandler) + "." + nameof(SendProfileConnectionData);

            // An explicit DefaultContractResolver keeps property names as declared instead of the
            // camelCase default set at startup.
            var jsonSerializerSettings = new JsonSerializerSettings { ContractResolver = new DefaultContractResolver() };
            var rawJson = JsonConvert.SerializeObject(mProfileConnectionData, jsonSerializerSettings);
            // The JSON is sent as UTF-16 little-endian bytes, unlike the UTF-8 used on stdout.
            var profileConnectionData = new System.Text.UnicodeEncoding().GetBytes(rawJson);
            var serverName = MultiProfileHelper.GetProfileRPCServerName(MessagingHost.Instance.BrowserType);

            Tracing.TraceInfo(methodName, $"Sending: {mProfileConnectionData}");
            RpcInterop.TorrovioRpcEzPostMessage(serverName, 1U, profileConnectionData);
        }
    }
}
