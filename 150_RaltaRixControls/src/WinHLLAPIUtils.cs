/*
 * Loads a WinHLLAPI library through a proxy, starts it, and then polls its list of active session
 * IDs on a timer. It raises SessionCreated or SessionDestroyed for each ID that appears or
 * disappears between two polls. Initialize, called directly or from OnDeserializationComplete at
 * runtime, loads DLLPath, runs startup and creates the timer. On each tick, UpdateSessionsInfo
 * holds LOCK while it takes a fresh sorted snapshot, swaps it into mPrevSessions and diffs old
 * against new in RaiseEvents. Dispose takes the same lock, marks the component disposed and stops
 * the timer before cleanup.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Text;
using System.Timers;
using RaltaRix.Controls.Interop;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls
{
    [ToolboxBitmap(typeof(WinHLLAPIUtils), "WinHLLAPIUtils.bmp")]
    [ToolboxItem(true)]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    public class WinHLLAPIUtils : Component, IPostDeserialization
    {
        /// <summary>
        /// These are the codes the proxy leaves in the last-error slot; CheckLastError maps each
        /// one to an exception.
        /// </summary>
        private const int ERROR_CODE_NOT_INITIALIZED = 1000;
        private const int ERROR_CODE_DLL_NOT_FOUND = 1001;
        private const int ERROR_CODE_FUNCTION_NOT_FOUND = 1002;
        private const int ERROR_CODE_DLL_NOT_32_BIT = 1003;

        /// <summary>
        /// Serves both as the initial mInterval and as the DefaultValue, so the designer does not
        /// serialize Interval while it equals 500.
        /// </summary>
        private const int DEFAULT_INTERVAL = 500;
        /// <summary>
        /// These objects are identity keys into the component's Events list. Only reference
        /// identity matters, and each instance has its own pair.
        /// </summary>
        private readonly object SESSION_CREATED_EVENT = new object();
        private readonly object SESSION_DESTROYED_EVENT = new object();
        /// <summary>
        /// Serializes timer ticks against Dispose, so a snapshot swap and library cleanup never
        /// interleave.
        /// </summary>
        private readonly object LOCK = new object();

        private int mInterval = DEFAULT_INTERVAL;
        private bool mInitialized;
        private bool mDisposed;
        
		/// <summary>
		/// Holds the previous sorted snapshot. Because it starts empty, the first tick reports
		/// every session that is already open as created.
		/// </summary>
		private char[] mPrevSessions = new char[] {};
		private System.Timers.Timer mTimer;

        /// <summary>
        /// Path of WinHLLAPI DLL file.
        /// </summary>
        [Description("Path of WinHLLAPI DLL file."), 
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), 
        Editor("RaltaRix.Adapters.Design.Editors.DllFileNameEditor, RaltaRix.Adapters.Design", typeof(UITypeEditor))]
        [MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
        public string DLLPath { get; set; }

        /// <summary>
        /// Interval in milliseconds for querying active WinHLLAPI sessions.
        /// </summary>
        [Description("Interval in milliseconds for querying active WinHLLAPI sessions. Interval cannot be modified after Initialization."), 
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), 
        DefaultValue(DEFAULT_INTERVAL)]
        [MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
        public int Interval
        {
            get
            {
                return mInterval;
            }
            // Interval is read only when Initialize builds the timer, so setting it afterwards
            // does not change how often the running timer polls.
            set
            {
                mInterval = value;
            }
        }

        /// <summary>
        /// Event to be raised when a session is created.
        /// </summary>
        [Description("Event to be raised when a session is created."), MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
        public event EventHandler<WinHLLAPISessionEventArgs> SessionCreated
		{
			add { this.Events.AddHandler(SESSION_CREATED_EVENT, value); }
			remove { this.Events.RemoveHandler(SESSION_CREATED_EVENT, value); }
		}

        /// <summary>
        /// Event to be raised when a session is destroyed.
        /// </summary>
        [Description("Event to be raised when a session is destroyed."), MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
        public event EventHandler<WinHLLAPISessionEventArgs> SessionDestroyed
		{
			add { this.Events.AddHandler(SESSION_DESTROYED_EVENT, value); }
			remove { this.Events.RemoveHandler(SESSION_DESTROYED_EVENT, value); }
        }

        /// <summary>
        /// Throws for the four known proxy codes. Any other value returns without effect. Callers
        /// run it after every proxy call to surface load failures that did not throw.
        /// </summary>
        private static void CheckLastError()
        {
            switch (Kernel.GetLastError())
            {
                case ERROR_CODE_NOT_INITIALIZED:
                    throw new Exception("The WinHLLLAPI proxy dll has not been inititalized.");
                case ERROR_CODE_DLL_NOT_FOUND:
                    throw new Exception("The specified WinHLLLAPI dll ({0}) could not be found.");
                case ERROR_CODE_FUNCTION_NOT_FOUND:
                    throw new Exception("The specified WinHLLLAPI function ({1}) could not be found in the WinHLLAPI dll.");
                case ERROR_CODE_DLL_NOT_32_BIT:
                    throw new Exception("The specified WinHLLLAPI dll ({0}) is not a 32-bit dll.");
            }
        }

        /// <summary>
        /// Runs as the timer's Elapsed handler on a thread-pool thread, once per interval.
        /// </summary>
        private void UpdateSessionsInfo()
        {
            try
            {
				lock (LOCK)
				{
					// A tick that was already queued when Dispose ran sees this flag and returns
					// instead of calling into the cleaned-up library.
					if(this.mDisposed)
					{
						return;
					}
					var currSessions = QuerySessions();
					var prevSessions = mPrevSessions;
					// If QuerySessions throws, this swap never happens, so the next successful
					// tick still diffs against the last good snapshot. Both arrays are sorted
					// ascending.
					mPrevSessions = currSessions;
					RaiseEvents(prevSessions, currSessions);
				}
            }
            catch (Exception ex)
            {
                // Not to throw to not terminate the application
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "WinHLLAPIUtils - Exception thrown while querying active WinHLLAPI sessions.");
                Diagnostic.PublishException(ex);
            }
        }

        /// <summary>
        /// Merges two ascending arrays in a single pass. For example, with prev ['A','C'] and curr
        /// ['B','C','D']: A&lt;B destroys A, C&gt;B creates B, the two C values advance together,
        /// and the leftover D is created.
        /// </summary>
        private void RaiseEvents(char[] prevSessions, char[] currSessions)
        {
            // This is a reference check only. Arrays with equal contents still go through the
            // merge, which then raises nothing.
            if (prevSessions == currSessions)
            {
                return;
            }

            var prevPos = 0;
            var currPos = 0;
            while (prevPos < prevSessions.Length && currPos < currSessions.Length)
            {
                // prev's ID is larger here, so curr's ID cannot be in prev and the session is new.
                if (prevSessions[prevPos] > currSessions[currPos])
                {
                    OnSessionCreated(currSessions[currPos++]);
                }
                else if (prevSessions[prevPos] < currSessions[currPos])
                {
                    // curr has moved past prev's ID, so that session has gone.
                    OnSessionDestroyed(prevSessions[prevPos++]);
                }
                else
                {
                    prevPos++;
                    currPos++;
                }
            }

            // Whatever remains in prev once curr is exhausted has been destroyed. Whatever remains
            // in curr is new.
            while (prevPos < prevSessions.Length)
            {
                OnSessionDestroyed(prevSessions[prevPos++]);
            }

            while (currPos < currSessions.Length)
            {
                OnSessionCreated(currSessions[currPos++]);
            }
        }
        /// <summary>
        /// Handlers run on the thread pool, so they do not execute while the tick holds LOCK. The
        /// order in which several notifications from one tick arrive is not guaranteed. No task
        /// starts if no handler is attached.
        /// </summary>
        private void OnSessionCreated(char session)
        {
            if (this.Events[SESSION_CREATED_EVENT] is EventHandler<WinHLLAPISessionEventArgs> sessionCreated)
            {
                var args = new WinHLLAPISessionEventArgs(session);
                System.Threading.Tasks.Task.Run(() => sessionCreated(this, args));
            }
        }

        private void OnSessionDestroyed(char session)
        {
            if (this.Events[SESSION_DESTROYED_EVENT] is EventHandler<WinHLLAPISessionEventArgs> sessionDestroyed)
            {
                var args = new WinHLLAPISessionEventArgs(session);
                System.Threading.Tasks.Task.Run(() => sessionDestroyed(this, args));
            }
        }

		/// <summary>
		/// Taking LOCK waits for any tick in progress. Setting mDisposed makes ticks that are still
		/// queued return early.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (LOCK)
				{
					mDisposed = true;
					if (mInitialized)
					{
						mInitialized = false;
						// The timer stops before library cleanup. A cleanup failure is only
						// logged, so base disposal still runs.
						mTimer.Stop();
						try
						{
							WinHllApiInterop.WinHLLAPICleanup();
						}
						catch (Exception ex)
						{
							Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK, "WinHLLAPICleanup failed.");
							Diagnostic.PublishException(ex);
						}
					}
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Check if a session is active.
		/// </summary>
        [Description("Check if a session is active."), MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
        public bool IsActive(char sessionId)
		{
			// Queries the library afresh rather than reading mPrevSessions, so the answer reflects
			// the moment of the call. Any QuerySessions exception propagates to the caller.
			foreach (var thisSession in QuerySessions())
            {
				if (sessionId == thisSession)
                {
					return true;
                }
            }

			return false;
		}

        /// <summary>
        /// Query and return an array of all active session IDs.
        /// </summary>
        [Description("Query and return an array of all active session IDs."), MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
        public char[] QuerySessions()
        {
            // use the 'Query sessions' function to retrieve a list of sessions.
            short func = Functions.QUERYSESSIONS;

            // retrieve the data as if all of the sessions are available.
            var length = 16 * 12;
            // Sized for 16 records of 12 characters (192). The buffer is pre-filled with '\0', so
            // records the library leaves untouched read as empty.
            var lengthref = (short)length;
            var buffBuilder = new StringBuilder(new string('\0', length));

            // specify the async mode
            short mode = 0;

            try
            {
                // mode goes in as 0 and comes back holding the return code that the switch below
                // reads.
                WinHllApiInterop.WinHLLAPI(ref func, buffBuilder, ref lengthref, ref mode);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK, "WinHLLAPI failed.");
                Diagnostic.PublishException(ex);
                // Unlike Initialize, this method rethrows interop failures after logging them.
                throw;
            }
            CheckLastError();

            // translate the returned error code, if any.
            switch (mode)
            {
                case ReturnCodes.WHLLOK:
                    // no error. The buffer contains as many records as were
                    // created and available.
                    var sessions = new char[26];
                    var size = 0;
                    // Steps through the buffer one 12-character record at a time and takes each
                    // record's first character as a session ID; '\0' marks an empty record, and at
                    // most 26 IDs are kept. For example, 'C' at 0, '\0' at 12 and 'A' at 24 gives
                    // ['A','C'] after sorting.
                    for (var i = 0; i < buffBuilder.Length && size < sessions.Length; i += 12)
                    {
                        var sessindex = buffBuilder[i];
                        if (sessindex != '\0')
                        {
                            sessions[size++] = sessindex;
                        }
                    }
                    // Trims the array to the IDs found and sorts it ascending, which the merge in
                    // RaiseEvents relies on.
                    Array.Resize(ref sessions, size);
                    Array.Sort(sessions);
                    return sessions;
                case ReturnCodes.WHLLNOTCONNECTED:
                    throw new Exception("An invalid presentation space was specified, or was not connected for window services.");
                case ReturnCodes.WHLLPARAMETERERROR:
                    throw new Exception("An invalid option (or string length) was specified.");
                case ReturnCodes.WHLLSYSERROR:
                    throw new Exception("The function failed due to a system error.");
                default:
                    throw new Exception("Unknown error.");
            }
        }

        /// <summary>
        /// Initialize WinHLLAPIUtils and start to periodically query active WinHLLAPI sessions.
        /// </summary>
        [Description("Initialize WinHLLAPIUtils and start to periodically query active WinHLLAPI sessions."), MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
        public void Initialize()
        {
            try
            {
                // Load failures are only logged here; CheckLastError then throws if the proxy set
                // a known code.
                WinHllApiInterop.InitializeWinHLLAPI(this.DLLPath);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK, "InitializeWinHLLAPI failed.");
                Diagnostic.PublishException(ex);
            }
            CheckLastError();

            var whllapiData = new LPWHLLAPIDATA
            {
                Version = BitConverter.ToInt16(new byte[] { 0x01, 0x00 }, 0)
            };
            // The -1 survives if WinHLLAPIStartup throws and CheckLastError finds no known code,
            // and the switch then reports "Unknown error".
            var result = -1;
            try
            {
                result = WinHllApiInterop.WinHLLAPIStartup(whllapiData.Version, ref whllapiData);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK, "WinHLLAPIStartup failed.");
                Diagnostic.PublishException(ex);
            }
            CheckLastError();

            switch (result)
            {
                case 0:
                    // Interval is read once here. mInitialized is set only after the timer starts,
                    // so Dispose stops a timer only when one exists.
                    mTimer = new System.Timers.Timer(Interval);
                    mTimer.Elapsed += delegate
                    {
                        UpdateSessionsInfo();
                    };

                    mTimer.Start();
                    mInitialized = true;
                    break;
                case 61444:
                    throw new Exception("The version of Windows HLLAPI support requested is not provided by this Windows HLLAPI implementation.");
                case 61443:
                    throw new Exception("The underlying network subsystem is not ready for network communication.");
                case 61441:
                    throw new Exception("The Windows HLLAPI version specified by the application is not supported by this DLL.");
                default:
                    throw new Exception("Unknown error.");
            }
        }

        [MemberVisibility(MemberVisibilityLevel.OM_NONE)]
        public void OnDeserializationComplete(Object sender)
        {
            // Starts automatically only at runtime. The component must be sited, outside design
            // and build mode, and DLLPath must name an existing file; otherwise Initialize has to
            // be called explicitly.
            if( Site != null && !Site.DesignMode && !ComponentSite.InBuildMode(this) && File.Exists(this.DLLPath))
            {
                this.Initialize();
            }
        }
    }

    /// <summary>
    /// Immutable carrier for one session ID; a new instance is built for every notification.
    /// </summary>
    public class WinHLLAPISessionEventArgs : EventArgs
    {
        public WinHLLAPISessionEventArgs(char session)
        {
            Session = session;
        }
        public char Session { get; }
    }

}
