/*
 * NativeSession is the base text-adapter session: subclasses supply the screen, the connection and
 * key sending, and this class runs the session lifecycle and raises its events. Start runs
 * Initialize, starts a background thread that runs a NativeMonitorForm message loop, waits until
 * MonitorFormStarted signals, then connects and primes the screen's change detection. Each
 * TimerTicked call checks the screen under TimerLock through OnScreenTextChanged, which raises
 * ScreenTextChanged when the text differs and CursorPositionChanged on every check. Stop reverses
 * Start: it disconnects, closes the form, joins its thread and disposes the invocation thread.
 * Intercepted keystrokes are raised asynchronously, and the keys are forwarded only if no handler
 * cancels them.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using RaltaRix.Utils;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Windows;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Text.NativeClasses
{
    /// <summary>
    /// Use the two-argument constructor: the parameterless one leaves the screen, the screen
    /// definition and both wait handles null, and Start and the dimension properties depend on
    /// them.
    /// </summary>
    public class NativeSession
    {
        
        #region Fields 

        /// <summary>
        /// Message template for failures on the monitor thread, or for exceptions HandleException
        /// is told were unhandled; {0} receives the exception message.
        /// </summary>
        private const string THREAD_EXCEPTION = "An unhandled exception occurred within the Text Adapter. The adapter will now shutdown.\n\nException Message:\n{0}";
        /// <summary>
        /// Message template HandleException shows for exceptions it is told were handled; {0}
        /// receives the exception message.
        /// </summary>
        private const string APPLICATION_EXCEPTION = "An exception occured within the Text Adapter.  The adapter will now shutdown.\n\nException Message:\n{0}";
        /// <summary>
        /// Milliseconds; the same limit applies to waiting for the monitor form to start, to
        /// waiting before closing it, and to joining its thread.
        /// </summary>
        private const int MONITOR_FORM_TIMEOUT = 5000;

        /// <summary>
        /// Created by the subclass through CreateNativeScreen in the constructor.
        /// </summary>
        protected NativeScreen mScreen;
        protected TextScreenDefinition mScreenDefinition;

        /// <summary>
        /// Change this only through SetConnected, so that ConnectedEvent and DisconnectedEvent fire
        /// on each transition.
        /// </summary>
        private bool mConnected;

        //Text adapter that instantiated this session...
        protected ITextAdapter mAdapter;
        //Handle to application for HostAppProcess
        protected IntPtr mHwnd;
        /// <summary>
        /// In this class the flag only adds a trace line to each screen check.
        /// </summary>
        protected bool mSupportsAsyncNotification;
        protected bool mDesigning;

        /// <summary>
        /// Runs StartMonitorForm; it is a background thread, so it does not keep the process alive.
        /// </summary>
        protected Thread mMonitorFormThread;		//thread that owns monitor form that receives the session events
        /// <summary>
        /// Reset by StartMonitorThread and set by MonitorFormStarted; StopMonitorThread waits on it
        /// before it closes the form.
        /// </summary>
        protected ManualResetEvent mMonitorFormStarted;
        /// <summary>
        /// Set when each intercepted-keystroke callback finishes, on both the success path and the
        /// failure path.
        /// </summary>
        protected ManualResetEvent mKeyStrokeInterceptedEvent;
        protected NativeMonitorForm mMonitorForm;

        private bool mFastFieldQuery;
        private int mDelayBeforeScreenCopy;
        /// <summary>
        /// When true, a forwarded intercepted keystroke is followed at once by a screen check.
        /// </summary>
        private bool mUpdateScreenOnKeyPress;

        /// <summary>
        /// Created on first use of Synchronizer; disposed and cleared by StopThreads or
        /// StopInvocationThread.
        /// </summary>
        private InvocationThread mInvocationThread;

        private object mTimerLock;
        /// <summary>
        /// True only after Start has fully succeeded; Stop clears it, and TryStop clears it on
        /// failure.
        /// </summary>
        private bool mSessionStarted;
        /// <summary>
        /// Counted up by UpdateStartAttempts and reset to zero by a successful Start.
        /// </summary>
        private int mStartAttempts;
        private DateTime mLastStartAttempt = DateTime.Now;

        #endregion

        #region Properties 

        public int Rows
        {
            get { return mScreenDefinition.Rows; }
        }

        public int Columns
        {
            get { return mScreenDefinition.Columns; }
        }

        /// <summary>
        /// Total cell count; for example, 24 rows by 80 columns gives 1920.
        /// </summary>
        public int Length
        {
            get { return mScreenDefinition.Rows * mScreenDefinition.Columns; }
        }

        public virtual IntPtr Hwnd
        {
            get { return mHwnd; }
        }

        public virtual bool Connected
        {
            get { return mConnected; }
        }

        /// <summary>
        /// Reports the connection flag, not SessionStarted, so it turns false as soon as Disconnect
        /// runs.
        /// </summary>
        public virtual bool Started
        {
            get { return mConnected; }
        }

        public virtual bool SupportsFields
        {
            get { return mScreenDefinition.SupportsFields; }
        }

        public virtual object ScreenType
        {
            get { return mScreenDefinition.TypeTag; }
        }

        public virtual NativeScreen Screen
        {
            get { return mScreen; }
        }

        public virtual bool Designing
        {
            get { return mDesigning; }
            set { mDesigning = value; }
        }

        public bool SupportsAsyncNotification
        {
            get { return mSupportsAsyncNotification; }
            set { mSupportsAsyncNotification = value; }
        }

        public bool FastFieldQuery
        {
            get { return mFastFieldQuery; }
            set { mFastFieldQuery = value; }
        }

        public int DelayBeforeScreenCopy
        {
            get
            {
                return mDelayBeforeScreenCopy;
            }
            set
            {
                mDelayBeforeScreenCopy = value;
            }
        }

        public bool UpdateScreenOnKeyPress
        {
            get { return mUpdateScreenOnKeyPress; }
            set { mUpdateScreenOnKeyPress = value; }
        }

        /// <summary>
        /// Created and started on first access; after StopThreads clears it, the next access builds
        /// a fresh thread.
        /// </summary>
        protected InvocationThread Synchronizer
        {
            get
            {
                if (mInvocationThread == null)
                {
                    mInvocationThread = new InvocationThread();
                    mInvocationThread.Start();
                }

                return mInvocationThread;
            }
        }

        #endregion

        #region Properties 

        public ITextAdapter Adapter
        {
            get { return mAdapter; }
            set { mAdapter = value; }
        }

        /// <summary>
        /// The lock TimerTicked holds while it checks the screen; any other caller that locks it is
        /// serialized with the timer.
        /// </summary>
        public object TimerLock
        {
            get
            {
                if (mTimerLock == null)
                {
                    mTimerLock = new object();
                }

                return mTimerLock;
            }
        }

        public bool SessionStarted
        {
            get { return mSessionStarted; }
        }

        public int StartAttempts
        {
            get { return mStartAttempts; }
        }

        public DateTime LastStartAttempt
        {
            get { return mLastStartAttempt; }
        }

        #endregion

        #region Events 

        [Category("Host")]
        public event EventHandler ScreenTextChanged;

        [Category("Host")]
        public event KeystrokeInterceptedEventHandler KeystrokeIntercepted;

        /// <summary>
        /// Raised when TimerTicked fails, just before the exception is rethrown.
        /// </summary>
        [Category("Session")]
        internal event EventHandler EmulatorStopped;

        [Category("Host")]
        public event EventHandler CursorPositionChanged;

        [Category("Host")]
        public event EventHandler ConnectedEvent;

        [Category("Host")]
        public event EventHandler DisconnectedEvent;

        #endregion

        #region Construction 

        public NativeSession()
        {
        }

        /// <summary>
        /// The screen is created before the definition is assigned, so a CreateNativeScreen
        /// override cannot read the screen definition yet.
        /// </summary>
        public NativeSession(TextScreenDefinition screenDefinition, bool supportsAsyncNotification)
        {
            mMonitorFormStarted = new ManualResetEvent(false);
            mScreen = CreateNativeScreen(this);
            mScreenDefinition = screenDefinition;
            mSupportsAsyncNotification = supportsAsyncNotification;
            mKeyStrokeInterceptedEvent = new ManualResetEvent(false);
        }

        #endregion

        #region Methods 

        public virtual void Start()
        {
            Diagnostic.TraceInfo(TraceCategory.TEXT, mAdapter, null, "NativeSession: Start");

            // Runs before the monitor thread starts, so subclass setup is in place before any form
            // callback.
            Initialize();

            try
            {
                // a monitor form that starts after its timeout is closed by the stop below, not left pumping
                StartMonitorThread();

                // Runs only after the monitor form has signalled that it started, or
                // StartMonitorThread has already thrown.
                Connect();
            }
            catch (Exception e)
            {
                Diagnostic.TraceWarning(TraceCategory.TEXT, mAdapter, null, "NativeSession.Start: Exception thrown while connecting session");
                Diagnostic.PublishException(e);
                Diagnostic.TraceWarning(TraceCategory.TEXT, mAdapter, null, "NativeSession.Start: Stopping session since it never completed starting. Connected = " + mConnected);

                // TryStop does not let cleanup errors replace the original exception, which is
                // rethrown below.
                TryStop();

                throw;
            }

            // These are reached only when both the monitor thread and the connection came up.
            mSessionStarted = true;
            mStartAttempts = 0;
            mLastStartAttempt = DateTime.Now;
        }

        protected virtual void Connect()
        {
            Diagnostic.TraceInfo(TraceCategory.TEXT, mAdapter, null, "NativeSession: Connect");

            // The subclass establishes the real connection; if it throws, the flag stays false and
            // no ConnectedEvent fires.
            InternalConnect();
            SetConnected(true);
            
            // The handle is read after SetConnected has raised ConnectedEvent, so handlers of that
            // event still see the previous handle.
            mHwnd = GetApplicationHwnd();

            //Prime the text change mechanism...			
            mScreen.WaitForTextChangeCompleteReset();
            // The result is discarded, so the screen present at connect time never raises
            // ScreenTextChanged; later checks report only changes after it.
            mScreen.DidScreenTextChange();
            mScreen.WaitForTextChangeCompleteSet();
        }

        /// <summary>
        /// Returns true only if Stop completed; if Stop throws after a successful start, it still
        /// stops the threads and clears SessionStarted, and errors from that cleanup propagate.
        /// </summary>
        public bool TryStop()
        {
            bool returnValue = false;

            Diagnostic.TraceInfo(TraceCategory.TEXT, mAdapter, null, "NativeSession: TryStop");

            try
            {
                Stop();
                returnValue = true;
            }
            catch
            {
                //Stop was interrupted before completing; still shut down the threads.
                if (mSessionStarted)
                {
                    try
                    {
                        StopThreads();
                    }
                    finally
                    {
                        mSessionStarted = false;	//regardless
                    }
                }
            }

            return returnValue;
        }

        public virtual void Stop()
        {
            Diagnostic.TraceInfo(TraceCategory.TEXT, mAdapter, null, "NativeSession: Stop");

            // Disconnect runs first, so DisconnectedEvent handlers run while the monitor form and
            // invocation thread are still alive.
            Disconnect();
            StopThreads();
            mSessionStarted = false;
        }

        /// <summary>
        /// The monitor thread is stopped first; if that throws because the form never started, the
        /// invocation thread is not disposed.
        /// </summary>
        private void StopThreads()
        {
            StopMonitorThread();
            
            if (mInvocationThread != null)
            {
                mInvocationThread.Dispose();
                mInvocationThread = null;
            }
        }

        /// <summary>
        /// Disposes only the invocation thread; the monitor form keeps running.
        /// </summary>
        public virtual void StopInvocationThread()
        {
            if (mInvocationThread != null)
            {
                mInvocationThread.Dispose();
                mInvocationThread = null;
            }
        }

        public virtual void Disconnect()
        {
            Diagnostic.TraceInfo(TraceCategory.TEXT, mAdapter, null, "NativeSession: Disconnect");

            SetConnected(false);
        }

        /// <summary>
        /// Events fire only on a real transition (false to true, or true to false); setting the
        /// same state again raises nothing. Handlers run on the caller's thread after the flag has
        /// changed.
        /// </summary>
        protected void SetConnected(bool newState)
        {
            bool connectedState = mConnected;

            mConnected = newState;

            if (connectedState == false && newState == true && ConnectedEvent != null)
            {
                ConnectedEvent(this, EventArgs.Empty);
            }

            if (connectedState == true && newState == false && DisconnectedEvent != null)
            {
                DisconnectedEvent(this, EventArgs.Empty);
            }
        }

        public void UpdateStartAttempts()
        {
            // The counter saturates at int.MaxValue instead of wrapping to a negative value.
            if (mStartAttempts < int.MaxValue)
            {
                mStartAttempts++;
            }

            // The time is recorded on every call, including once the counter has saturated.
            mLastStartAttempt = DateTime.Now;
        }

        #endregion

        #region NativeMonitorForm Callback 

        internal void MonitorFormStarted()
        {
            // Releases the wait in StartMonitorThread, and later the wait in StopMonitorThread.
            mMonitorFormStarted.Set();
        }

        /// <summary>
        /// Checks the screen only while connected and while the adapter is not stopping. On any
        /// exception it raises EmulatorStopped and rethrows to the caller.
        /// </summary>
        internal void TimerTicked()
        {
            try
            {
                TextAdapter adapter = this.Adapter as TextAdapter;

                //do not proceed if we are currently Disconnecting, Stopping, or NOT Connected at all...
                if (Connected && (!adapter.IsTextAdapterStopping))
                {
                    // Serializes screen checks with any other code holding TimerLock, so change
                    // detection never runs twice at once through this path.
                    lock (TimerLock)
                    {
                        OnScreenTextChanged();
                    }
                }
            }
            catch
            {
                if (EmulatorStopped != null) EmulatorStopped(this, EventArgs.Empty);
                throw;
            }
        }

        #endregion

        #region Internal Methods 

        internal protected delegate void HandleExceptionDelegate(Exception ex, bool unhandled);
        
        /// <summary>
        /// When called from another thread, it marshals itself onto the monitor form's thread with
        /// a blocking Invoke. A NativeException gets its own warning and leaves the session
        /// connected; any other exception is published, shown with the matching template, and
        /// disconnects the session.
        /// </summary>
        internal protected void HandleException(Exception ex, bool unhandled)
        {
            if (mMonitorForm != null && mMonitorForm.InvokeRequired)
            {
                mMonitorForm.Invoke(new HandleExceptionDelegate(HandleException), new object[] { ex, unhandled });
            }
            else
            {
                try
                {
                    // True means a NativeException, which has already shown its warning.
                    if (!HandleNativeException(ex))
                    {
                        Diagnostic.PublishException(ex);

                        if (unhandled)
                        {
                            MessageBox.Show(string.Format(THREAD_EXCEPTION, ex.Message),
                                "Text Adapter Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show(string.Format(APPLICATION_EXCEPTION, ex.Message),
                                "Text Adapter Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }

                        Disconnect();
                    }
                }
                catch
                {
                    //otherwise problems within the top levle exception handler cause problems shutting down.
                }
            }
        }

        /// <summary>
        /// Blocks the caller until the form signals it started; after the timeout it throws, and
        /// Start turns that into a TryStop and a rethrow.
        /// </summary>
        protected virtual void StartMonitorThread()
        {
            // Reset first, so a signal left over from an earlier start cannot satisfy this wait.
            mMonitorFormStarted.Reset();
            mMonitorFormThread = new Thread(StartMonitorForm);
            mMonitorFormThread.Name = "MonitorForm Thread";
            mMonitorFormThread.IsBackground = true;
            mMonitorFormThread.Start();

            //so that design props are not overridden before initializefields is called - due to startup order of events...
            if (mMonitorFormStarted.WaitOne(MONITOR_FORM_TIMEOUT, false) == false)
            {
                throw new BaseApplicationException("Start monitor thread timed out");
            }
        }

        /// <summary>
        /// Runs on the monitor thread; Application.Run blocks until the form closes, and that ends
        /// the thread.
        /// </summary>
        protected virtual void StartMonitorForm()
        {
            try
            {
                // Creating the form on this thread makes this thread the owner of its window and
                // message loop.
                mMonitorForm = new NativeMonitorForm(this); 
                
                Application.Run(mMonitorForm);
            }
            catch (Exception e)
            {
                try
                {
                    try
                    {
                        Diagnostic.PublishException(e);
                        MessageBox.Show(string.Format(THREAD_EXCEPTION, e.Message), "Text Adapter Error");
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    //Calling Disconnect from within the thread that generated the error,
                    //it might not give the other threads chance to stop themselves (they would forever call SendKey.)
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// Throws if the form has not signalled within the timeout; otherwise it closes the form on
        /// its own thread and waits for that thread to end.
        /// </summary>
        protected virtual void StopMonitorThread()
        {
            if (mMonitorFormStarted.WaitOne(MONITOR_FORM_TIMEOUT, false) == false)
            {
                throw new BaseApplicationException("Can't stop Monitor form because it has not been started");
            }

            //Close monitor form
            SafeInvokeHelper.Invoke(mMonitorForm, "Close", new object[0]);

            // its thread ends with the form's message loop: a stopped session leaves no thread pumping
            if (Thread.CurrentThread != mMonitorFormThread)
            {
                // The join waits at most the timeout, and its result is ignored.
                mMonitorFormThread.Join(MONITOR_FORM_TIMEOUT);
            }

            mMonitorForm = null;
        }

        /// <summary>
        /// Every call raises CursorPositionChanged. ScreenTextChanged and WaitForRefreshSet follow
        /// only when the screen reports changed text.
        /// </summary>
        protected internal virtual void OnScreenTextChanged()
        {
            //Prevent multiple synchronous events from arriving while we are in the middle of the previous one...

            mScreen.WaitForTextChangeCompleteReset();

            if (mSupportsAsyncNotification)
            {
                Diagnostic.TraceInfo(TraceCategory.TEXT,
                                                  mAdapter, null,
                                                  "OnScreenTextChanged: Asynchonous notification of screen changed received");
            }

            if (mScreen.DidScreenTextChange())
            {
                FireScreenTextChangedEvent();

                mScreen.WaitForRefreshSet();
            }

            OnCursorPositionChanged();

            // This runs only if nothing above threw.
            mScreen.WaitForTextChangeCompleteSet();

        }

        protected virtual void FireScreenTextChangedEvent()
        {
            if (ScreenTextChanged != null)
            {
                ScreenTextChanged(this, EventArgs.Empty);
            }

        }

        #endregion


        #region Internal KeystrokeIntercepted 

        /// <summary>
        /// The event is invoked with BeginInvoke, so the caller does not wait for handlers; the
        /// arguments double as the async state that the callback reads back.
        /// </summary>
        internal protected void FireKeystrokeInterceptedEvent(KeystrokeInterceptedEventArgs args)
        {
            if (KeystrokeIntercepted != null) 
            {
                //We have to be careful when firing KeystrokeIntercepted, since it is firing to the Workflow Thread (Service Host thread) at call time...
                KeystrokeIntercepted.BeginInvoke(this, args, OnKeystrokeInterceptedCallback, args);
            }
        }

        /// <summary>
        /// EndInvoke rethrows any handler exception. When no handler cancels, the key string is
        /// forwarded and the screen may be refreshed. A NativeException is reported by a message
        /// box; any other failure sets the completion event and is thrown wrapped.
        /// </summary>
        protected virtual void OnKeystrokeInterceptedCallback(IAsyncResult ar)
        {
            KeystrokeInterceptedEventArgs args = ar.AsyncState as KeystrokeInterceptedEventArgs;

            if (args == null)
            {
                // Only reached if the async state is not keystroke arguments; the completion event
                // is not set on this path.
                throw new BaseApplicationException("Could not retrieve KeystrokeInterceptedEventArgs from IAsyncResult.");
            }

            try
            {
                KeystrokeIntercepted.EndInvoke(ar);

                if (!args.Cancel)
                {
                    SendInterceptedKeyString(args.KeyString);

                    if (mUpdateScreenOnKeyPress)
                    {
                        OnScreenTextChanged();
                    }
                }
            }
            catch (Exception e)
            {
                if (!HandleNativeException(e))
                {
                    mKeyStrokeInterceptedEvent.Set();
                    throw new BaseApplicationException("Exception during asynchronous event KeystrokeIntercepted.", e);
                }
            }

            mKeyStrokeInterceptedEvent.Set();
        }

        #endregion

        #region Internal Utils 

        /// <summary>
        /// Returns true for every NativeException, including types without a message here, and
        /// false for any other exception.
        /// </summary>
        private static bool HandleNativeException(Exception ex)
        {
            bool returnVal = false;

            if(ex is NativeException)
            {
                returnVal = true;
                switch(((NativeException)ex).ExceptionType)
                {
                    case NativeExceptionType.FatalError:
                        MessageBox.Show("An error occured while sending keystrokes to the application: " + ex.Message,
                                        "Keystroke Error", 
                                        MessageBoxButtons.OK, 
                                        MessageBoxIcon.Warning);
                        break;
                    case NativeExceptionType.KeystrokeInhibited:
                        MessageBox.Show("Data entry not allowed at current cursor location or RESET required.  Use Ctrl+R to reset if necessary",
                                        "Data Entry Inhibited",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning);
                        break;
                    case NativeExceptionType.PresentationSpaceBusy:
                        MessageBox.Show("Application is busy.  Wait and try again", 
                                        "Application Busy", 
                                        MessageBoxButtons.OK, 
                                        MessageBoxIcon.Warning);
                        break;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Replaces each backslash followed by three octal digits with the single character of that
        /// code; a string without backslashes is returned unchanged.
        /// </summary>
        protected internal static string ParseControlSequence(string controlSequence)
        {
            string returnString = controlSequence;
            int controlPos;

            //If we have a control sequence, then parse it.  Otherwise,
            //just pass in the string as is.
            while ((controlPos = returnString.IndexOf('\\')) != -1)
            {

                string octalNum;
                int decNum = 0;

                // A backslash needs three characters after it; a backslash among the last three
                // characters throws.
                if ((returnString.Length < controlPos + 4))
                {
                    throw new Exception(
                        "Not enough digits in escape sequence: Escape sequences must take the form \\nnn, where nnn is a 3-digit escape sequence in octal (base 8)");
                }

                octalNum = returnString.Substring(controlPos + 1, 3);

                try
                {
                    // Digits are read right to left, so the exponent equals the distance from the
                    // rightmost digit.
                    for (int octalDigit = octalNum.Length - 1; octalDigit >= 0; octalDigit--)
                    {
                        // A non-digit character makes int.Parse throw FormatException; digits 8
                        // and 9 parse and are rejected below.
                        int currentDigit = int.Parse(new String(octalNum[octalDigit], 1));
                        
                        if ((currentDigit < 0) || (currentDigit > 7))
                        {
                            throw new Exception(
                                "Octal digit not 0-7: Escape sequences must take the form \\nnn, where nnn is a 3-digit escape sequence in octal (base 8)");
                        }
                        
                        // For example, with "\012", 2 times 1 plus 1 times 8 plus 0 times 64 gives
                        // 10.
                        decNum += (int)(currentDigit * Math.Pow(8, octalNum.Length - octalDigit - 1));
                    }
                }
                catch (FormatException)
                {
                    throw new Exception(
                        "Octal digit not 0-7: Escape sequences must take the form \\nnn, where nnn is an escape sequence in octal (base 8)");
                }

                // The four characters (backslash and three digits) are replaced by one character,
                // and the search then starts again from the beginning.
                returnString = returnString.Remove(controlPos, 4);
                returnString = returnString.Insert(controlPos, new String((char)decNum, 1));
            }

            return returnString;
        }

        protected internal void OnCursorPositionChanged()
        {
            if (this.CursorPositionChanged != null)
            {
                this.CursorPositionChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Virtual Methods 

        /// <summary>
        /// Called from the constructor; a subclass must override it or construction throws.
        /// </summary>
        protected virtual NativeScreen CreateNativeScreen(NativeSession session)
        {
            throw new NotSupportedException();
        }
        protected virtual void Initialize() { }

        /// <summary>
        /// Called by Connect; a subclass must override it or Start fails and stops the session.
        /// </summary>
        public virtual void InternalConnect()
        {
            throw new NotSupportedException();
        }

        protected internal virtual void OnKeystrokeIntercepted() { }

        public virtual IntPtr GetApplicationHwnd()
        {
            return IntPtr.Zero;
        }

        public virtual string GetKey()
        {
            return string.Empty;
        }

        public virtual void SendKey(HostKeys key) { }

        /// <summary>
        /// Sent as a one-character string through SendKeyString.
        /// </summary>
        public virtual void SendKey(char key)
        {
            this.SendKeyString(new string((char)key, 1));
        }

        public virtual string GetKeyString()
        {
            return string.Empty;
        }

        public virtual void SendControlSequence(string controlSequence) { }

        public virtual void SendKeyString(string key) { }

        public virtual void SendWin32Key(Keys key) { }

        /// <summary>
        /// By default the intercepted keys are forwarded unchanged; override this to treat them
        /// differently.
        /// </summary>
        public virtual void SendInterceptedKeyString(string key)
        {
            this.SendKeyString(key);
        }

        #endregion
    }
}
