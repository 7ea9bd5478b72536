/*
 * Hosts the Drift session ActiveX control on its own STA thread and drives it from adapter
 * threads. Every property read or write, field update and screen read is marshaled onto the form's
 * thread through Invoke, and only drift error 32023 is absorbed along the way. Screen readiness is
 * tracked with two ManualResetEvents and an ack counter: setting IsScreenReady to false raises
 * mDataAck and sends it to the control, and the control's data and response events come back
 * through ConfirmAck. A matching ack sets the data signal that the IsScreenReady getter waits on,
 * while the end-session message sets the host signal that IsHostReady waits on. Construction
 * blocks until the form reports it has started, and Initialize then attaches the session and
 * probes for field support.
 */
namespace RaltaRix.Adapters.Text.Host.Eltera.Drift.Common
{
    using System;
    using System.Collections;
    using System.Windows.Forms;
    using System.Threading;
    using RaltaRix.Adapters.Text;
    using SessionLib;
    using AxSessionLib;
    using RaltaRix.Diagnostics;
    using Torrovio.Exceptions;

    public class AxSessionFormContainer 
    {
        /// <summary>
        /// Format string shown in a message box when the form thread's message loop throws; {0}
        /// takes the exception message.
        /// </summary>
        private const string THREAD_EXCEPTION = "An unhandled exception occurred within the Text Adapter. The adapter will now shutdown.\n\nException Message:\n{0}";
        private NativeClasses.NativeSession mNativeSession;
        private bool mThreadInitialized;
        private bool mSessionConnected;
        private bool mIsHostReady;
        private bool mIsScreenReady;
        /// <summary>
        /// Set when a function key is sent to a session with field support; while it is set, a
        /// string response does not confirm an ack, and ConfirmAck clears it.
        /// </summary>
        private bool mIsFunctionKeyPending = false;
        /// <summary>
        /// Number of the ack last sent to the control: each IsScreenReady = false raises it and a
        /// matching ConfirmAck lowers it, so 0 becomes 1 on request and returns to 0 when ack 1
        /// arrives.
        /// </summary>
        private short mDataAck = 0;
        /// <summary>
        /// True once the control reports forms mode or the first screen returns field info; while
        /// false, GetAxFieldInfo returns null and SendTextToCurrentPosition falls back to
        /// PROP_SEND_TO.
        /// </summary>
        private bool mSupportsFields;
        protected Thread mMonitorFormThread;
        /// <summary>
        /// Set by MonitorFormStarted; StartMonitorThread waits on it.
        /// </summary>
        protected ManualResetEvent mMonitorFormStarted;
        /// <summary>
        /// Set when an expected ack arrives or after drift error 32023, and waited on by the
        /// IsScreenReady getter.
        /// </summary>
        protected ManualResetEvent mGotDataSignal;
        /// <summary>
        /// Set by the end-session message and waited on by the IsHostReady getter.
        /// </summary>
        protected ManualResetEvent mGotHostSignal;
        protected AxSessionForm mAxSessionForm;

        /// <summary>
        /// Occurs when the drift DLLs returns an error message
        /// </summary>
        public event DriftErrorDelegate DriftError;

        public NativeClasses.NativeSession Session
        {
            get
            {
                return mNativeSession;
            }
        }

        /// <summary>
        /// Reads and writes go through the control's PROP_CONNECT property on the form thread.
        /// </summary>
        private enumConnectType ConnectType
        {
            get
            {
                return (enumConnectType)this.InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_CONNECT);
            }
            set
            {
                this.InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_CONNECT, value);
            }
        }

        public bool IsInitialized
        {
            get
            {
                return mThreadInitialized;
            }
            set
            {
                mThreadInitialized = value;
            }
        }

        public bool IsConnected
        {
            get
            {
                return mSessionConnected;
            }
            set
            {
                mSessionConnected = value;
            }
        }

        public bool IsHostReady
        {
            get
            {
                // Once true the value stays cached, so only the first read after a start-session
                // message blocks, for up to DriftTimeout.HostReady.Timeout. The signal is reset
                // after every wait, so a later wait needs a fresh end-session message.
                if (!mIsHostReady)
                {
                    mIsHostReady = mGotHostSignal.WaitOne(DriftTimeout.HostReady.Timeout, false);
                    mGotHostSignal.Reset();
                }
                return mIsHostReady;
            }
            set
            {
                mIsHostReady = value;
            }
        }

        public bool IsScreenReady
        {
            get
            {
                // Waits only while the host is ready and the screen is not yet marked ready. The
                // timeout is in milliseconds, since the trace divides it by 1000 to report
                // seconds. The data signal is reset after the wait, so each ready state must be
                // earned by a new ack.
                if (!mIsScreenReady && mIsHostReady)
                {
                    System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
                    timer.Reset();

                    mIsScreenReady = mGotDataSignal.WaitOne(DriftTimeout.ScreenReady.Timeout, false);
                    if (!mIsScreenReady)
                    {
                        Diagnostic.TraceWarning(TraceCategory.TEXT, this.Session.Adapter, null,
                            string.Format("IsScreenReady: Timed out after waiting {0} seconds for screen to settle", DriftTimeout.ScreenReady.Timeout / 1000));
                    }
                    mGotDataSignal.Reset();
                }

                return mIsScreenReady;
            }
            set
            {
                // Clearing starts a new wait cycle: the ack number goes up by one and is sent to
                // the control through PROP_ACK, and any old data signal is dropped so the getter
                // waits for this ack. Setting true only updates the flag.
                if (!value)
                {
                    this.mDataAck++;
                    InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_ACK, mDataAck);
                    mGotDataSignal.Reset();
                }

                mIsScreenReady = value;
            }
        }

        /// <summary>
        /// Blocks until the form's thread signals it has started, or throws if StartMonitorThread
        /// times out. The form is created here on the caller's thread before the monitor thread
        /// runs it.
        /// </summary>
        public AxSessionFormContainer(NativeClasses.NativeSession nativeSession)
        {
            mAxSessionForm = new AxSessionForm(this);
            mNativeSession = nativeSession;
            mMonitorFormStarted = new ManualResetEvent(false);
            mGotDataSignal = new ManualResetEvent(false);
            mGotHostSignal = new ManualResetEvent(false);
            System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(OnThreadException);
            StartMonitorThread();
        }

        public void Initialize(string sessionName, string cfgFile)
        {
            ConnectAxSession(sessionName, cfgFile);
        }

        private delegate object SetAxPropertyDelegate(AxSessionForm.enumProperty axProperty, object value);

        private object InvokeAxPropertyMethod(AxSessionForm.enumProperty axProperty)
        {
            return this.InvokeAxPropertyMethod(axProperty, null);
        }

        /// <summary>
        /// On a thread other than the form's, it calls itself again through Invoke so the control
        /// is only touched on its own thread. On the form's thread it hands the property and value
        /// to SetAxProperty and returns that result.
        /// </summary>
        private object InvokeAxPropertyMethod(AxSessionForm.enumProperty axProperty, object value)
        {
            object result = null;
            if (this.mAxSessionForm.InvokeRequired)
            {
                try
                {
	                result = this.mAxSessionForm.Invoke(
		                new SetAxPropertyDelegate(this.InvokeAxPropertyMethod),
		                new object[] { axProperty, value });
                }
                catch (Exception ex)
                {
                    // A marshaled failure whose message parses as drift error 32023 is absorbed:
                    // waiting goes back to receive-only, monitoring is turned off, and the data
                    // signal is set so a pending IsScreenReady wait returns at once; the call then
                    // returns null. Any other exception is rethrown.
                    short errorCode = 0;
                    if (IsDriftError(ex.Message, ref errorCode) && errorCode == 32023)
                    {
                        //set the correct marks
                        this.InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_WAIT_FOR, enumXmitType.enumReceiveOnly);
                        //If this error occurs, just break the reset back to no event monitoring
                        this.InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_MONITOR_TYPE, enumMonitorType.enumMonitorNone);
                        //Set Data Signal so our wait handles are not blocked
                        this.mGotDataSignal.Set();
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                result = mAxSessionForm.SetAxProperty(axProperty, value);
            }
            return result;
        }

        /// <summary>
        /// Writes a field's whole text through the control, marshaled to the form thread in the
        /// same way as property calls.
        /// </summary>
        private void InvokeSetAxField(short fieldIndex, string fieldText)
        {
            if (this.mAxSessionForm.InvokeRequired)
            {
                this.mAxSessionForm.Invoke(new SetAxFieldDelegate(InvokeSetAxField),
                    new object[] { fieldIndex, fieldText });
            }
            else
            {
                this.mAxSessionForm.SetAxField(fieldIndex, fieldText);
            }
        }

        private delegate void SetAxFieldDelegate(short fieldIndex, string fieldText);

        /// <summary>
        /// Writes text into the field under the cursor and keeps the rest of that field. The loop
        /// stops at the first field that starts after the cursor. It returns true whenever field
        /// info was available, even if no field held the cursor, so only a missing field list falls
        /// back to PROP_SEND_TO.
        /// </summary>
        private bool SendTextToField(string text)
        {
            ArrayList axFieldInfo = GetAxFieldInfo();
            if (axFieldInfo != null)
            {
                // The cursor position is 1 based so use 0 based position
                int cursorPosition = this.GetCursorPosition() - 1;

                foreach (AxFieldInfo field in axFieldInfo)
                {
                    if (cursorPosition < field.StartOffset)
                    {
                        break;
                    }

                    // Example: a field at offset 10 with width 5 and text "ABCDE", cursor at
                    // 0-based 12, text "xy". Remaining is 3, sendLength 2 and offset 2, so the new
                    // text is "AB"+"xy"+"E" = "ABxyE" and the cursor moves to 13.
                    int remainingFieldLen = (field.StartOffset + field.Width) - cursorPosition;

                    if (remainingFieldLen > 0)
                    {
                        int sendLength = Math.Min(remainingFieldLen, text.Length);
                        int offset = cursorPosition - field.StartOffset;

                        // Prepend up to offset.
                        string newText = field.Text.Substring(0, offset) +
                            // Replace length of sendLength at offset
                            text.Substring(0, sendLength) +
                            // Replace remainder upto fieldLen
                            field.Text.Substring(offset + sendLength, remainingFieldLen - sendLength);
                        InvokeSetAxField((short)field.FieldIndex, newText);

                        if (text == "\b")
                        {
                            // do a backwards cursor movement
                            this.SetCursorPosition(cursorPosition - 1);
                            break;
                        }

                        // The cursor always moves one position, whatever sendLength was.
                        this.SetCursorPosition(cursorPosition + 1);
                        break;
                    }
                }
            }
            return axFieldInfo != null;
        }

        /// <summary>
        /// Runs only after the host signal arrives. It starts a new ack cycle, then has the control
        /// send with no special key and watch incoming data for a newline within the Drift timeout.
        /// The result is whether the data signal arrived before the screen timeout.
        /// </summary>
        private bool WaitForFirstScreen()
        {
            bool result = false;
            if (IsHostReady)
            {
                IsScreenReady = false;
                InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_WAIT_FOR, enumXmitType.enumSendAndReceive);
                InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_MONITOR_TYPE, enumMonitorType.enumMonitorData);
                InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_MONITOR_STRING, "\n");
                InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_TIME_OUT, (short)DriftTimeout.DriftReady.Timeout);
                InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_SEND_KEY, enumSpecialKey.enumNotSpecial);
                result = IsScreenReady;
            }
            return result;
        }

        private delegate ArrayList GetAxFieldInfoInternalDelegate();

        /// <summary>
        /// Off the form thread, it marshals only when the host is ready and the IsScreenReady
        /// getter, which may block, returns true; otherwise it returns null, with a warning if the
        /// host is not ready. On the form thread, drift errors are traced, other exceptions are
        /// published, and null is returned.
        /// </summary>
        private ArrayList GetAxFieldInfoInternal()
        {
            ArrayList fields = null;
            if (this.mAxSessionForm.InvokeRequired)
            {
                if (mIsHostReady)
                {
                    if (IsScreenReady)
                    {
                        fields = ((ArrayList)this.mAxSessionForm.Invoke(
                            new GetAxFieldInfoInternalDelegate(this.GetAxFieldInfoInternal)));
                    }
                }
                else
                {
                    Diagnostic.TraceWarning(TraceCategory.TEXT, this.Session.Adapter, null, "GetAxFieldInternal: Host not ready to get field info");
                }
            }
            else
            {
                try
                {
                    fields = mAxSessionForm.GetAxFieldInfo();
                }
                catch (Exception ex)
                {
                    if (IsDriftError(ex.Message))
                    {
                        Diagnostic.TraceError(TraceCategory.TEXT, string.Format("GetAxFieldInternal: Drift exception thrown while trying to get field info: {0}", ex.Message));
                    }
                    else
                    {
                        Diagnostic.PublishException(ex, null);
                    }
                }
            }
            return fields;
        }

        public string GetScreenText()
        {
            // Row 1, column 1 and the session length together read the whole screen.
            return GetScreenText(1, 1, mNativeSession.Length);
        }

        private delegate string GetScreenTextDelegate(short row, short column, int size);

        /// <summary>
        /// Row and column are 1-based and are passed straight to the form.
        /// </summary>
        public string GetScreenText(short row, short column, int size)
        {
            string text;
            if (this.mAxSessionForm.InvokeRequired)
            {
                text = this.mAxSessionForm.Invoke(
                    new GetScreenTextDelegate(this.GetScreenText),
                    new object[] { row, column, size }) as string;
            }
            else
            {
                text = mAxSessionForm.GetScreenText(row, column, size);
            }
            return text;
        }

        public void SendTextToCurrentPosition(string text)
        {
            if (!SendTextToField(text))
            {
                InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_SEND_TO, text);
            }
        }

        public void SendFunctionKey(enumKeyFID keyId)
        {
            if (keyId != enumKeyFID.enumKeyNull)
            {
                if (mSupportsFields)
                {
                    mIsFunctionKeyPending = true;
                }
                InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_SEND_FUNCTION, keyId);
            }
        }

        /// <summary>
        /// Takes a 0-based linear position. Example with 80 columns: 85 gives row 1 and column 5,
        /// which are sent as row 2 and column 6.
        /// </summary>
        public void SetCursorPosition(int position)
        {
            int row = position / mNativeSession.Columns;
            int column = position % mNativeSession.Columns;
            SetCursorPosition(row, column);
        }

        public void SetCursorPosition(int row, int column)
        {
            InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_CURSOR_ROW, (short)(row + 1));
            InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_CURSOR_COLUMN, (short)(column + 1));
        }

        /// <summary>
        /// Takes a 1-based row and column and returns a position whose row part is 0-based but
        /// whose column stays 1-based. Row 2, column 5 with 80 columns gives 85, one more than the
        /// 0-based offset, which is why SendTextToField subtracts 1.
        /// </summary>
        public int GetCursorPosition(int row, int column)
        {
            row -= 1;
            return column + (row * mNativeSession.Columns);
        }

        public int GetCursorPosition()
        {
            // The control returns the cursor values boxed as short.
            int row = (short)InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_CURSOR_ROW);
            int column = (short)InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_CURSOR_COLUMN);
            return GetCursorPosition(row, column);
        }

        public int GetSessionHandle()
        {
            return (int)InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_SESSION_HANDLE);
        }

        /// <summary>
        /// Returns null without asking the control until field support has been detected.
        /// </summary>
        public ArrayList GetAxFieldInfo()
        {
            ArrayList fieldInfo = null;
            if (mSupportsFields)
            {
                fieldInfo = GetAxFieldInfoInternal();
            }
            return fieldInfo;
        }

        /// <summary>
        /// The thread is STA because the form hosts an ActiveX control and runs a Windows Forms
        /// message loop. mThreadInitialized is set only when the start signal arrives in time.
        /// </summary>
        protected void StartMonitorThread()
        {
            mMonitorFormThread = new Thread(StartMonitorForm);
            mMonitorFormThread.SetApartmentState(ApartmentState.STA);
            mMonitorFormThread.Start();
            if (!mMonitorFormStarted.WaitOne(DriftTimeout.MonitorForm.Timeout, false))
            {
                throw new BaseApplicationException(string.Format("Monitor thread did not start within {0} ms", DriftTimeout.MonitorForm.Timeout));
            }
            mThreadInitialized = true;
        }

        /// <summary>
        /// Application.Run blocks until the form closes. A failure shows a message box and is
        /// published, and errors from that reporting are swallowed so the thread simply ends.
        /// </summary>
        protected virtual void StartMonitorForm()
        {
            try
            {
                System.Windows.Forms.Application.Run(mAxSessionForm);
            }
            catch (Exception ex)
            {
                try
                {
                    MessageBox.Show(string.Format(THREAD_EXCEPTION, ex.Message),
                        "Text Adapter Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Diagnostic.PublishException(ex, null);
                }
                catch 
                { 
                }
            }
        }

        /// <summary>
        /// Releases the wait in StartMonitorThread.
        /// </summary>
        public void MonitorFormStarted()
        {
            mMonitorFormStarted.Set();
        }

        /// <summary>
        /// Closes the start event, so it cannot be waited on after this.
        /// </summary>
        public void MonitorFormEnded()
        {
            Diagnostic.TraceVerbose(TraceCategory.TEXT, Session.Adapter, null, "MonitorFormEnded: Monitor form has ended");
            mMonitorFormStarted.Close();
        }

        /// <summary>
        /// The config file and session name are set before the launch state. The session is
        /// attached only if it is not attached yet and has no connect type. After attaching, the
        /// connect type becomes reconnect; if the first screen arrives and field info can be read,
        /// field support and PROP_NEED_RESPONSE are turned on. IsConnected always comes from a
        /// fresh PROP_ATTACH read, and any exception is passed to DriftError instead of being
        /// thrown.
        /// </summary>
        private void ConnectAxSession(string sessionName, string cfgFile)
        {
            try
            {
                InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_CFG, cfgFile);
                InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_SESSION, sessionName);
                InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_LAUNCH_DRIFT, enumLaunchStates.enumLaunchKill);

                bool isAttached = (bool)InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_ATTACH);
                if (!isAttached && this.ConnectType == enumConnectType.enumNullConnect)
                {
                    InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_ATTACH, true);
                    this.ConnectType = enumConnectType.enumReConnect;
                    Diagnostic.TraceVerbose(TraceCategory.TEXT, Session.Adapter, null, "ConnectAxSession: Connected to Drift via ActiveX control");
                    if (WaitForFirstScreen())
                    {
                        if (GetAxFieldInfoInternal() != null)
                        {
                            mSupportsFields = true;
                            InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_NEED_RESPONSE, true);
                        }
                    }
                }

                this.IsConnected = ((bool)InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_ATTACH));
            }
            catch (Exception ex)
            {
                this.DriftError(this, ex);
            }
        }

        /// <summary>
        /// Shuts down the control's session; the form and its thread keep running until
        /// StopMonitorThread.
        /// </summary>
        public virtual void Stop()
        {
            AxShutdown();
            Diagnostic.TraceVerbose(TraceCategory.TEXT, Session.Adapter, null, "Stop: Drift ActiveX control shutdown");
        }

        private delegate void StopMonitorThreadDelegate();

        /// <summary>
        /// Closing the form ends the Application.Run loop in StartMonitorForm, so the monitor
        /// thread finishes.
        /// </summary>
        public virtual void StopMonitorThread()
        {
			if (this.mAxSessionForm.InvokeRequired)
			{
				this.mAxSessionForm.Invoke(new StopMonitorThreadDelegate(StopMonitorThread));
				return;
			}
            mAxSessionForm.Close();
            Diagnostic.TraceVerbose(TraceCategory.TEXT, Session.Adapter, null, "StopMonitorThread: Drift ActiveX control container form closed");
        }

        private delegate short AxShutdownDelegate();

        /// <summary>
        /// Closes the session, clears the connect type, detaches, and returns HAPIShutDown's
        /// result. When called off the form thread it re-invokes itself on the form thread, so the
        /// three property steps run again there before HAPIShutDown.
        /// </summary>
        private short AxShutdown()
        {
            InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_CLOSE_SESSION, true);
            ConnectType = enumConnectType.enumNullConnect;
            InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_ATTACH, false);
            short result;
			if (this.mAxSessionForm.InvokeRequired)
			{
                result = (short)this.mAxSessionForm.Invoke(
                    new AxShutdownDelegate(this.AxShutdown));
            }
            else
            {
                result = this.mAxSessionForm.HAPIShutDown();
            }
            return result;
            
        }

        /// <summary>
        /// Static handler added in every constructor; it publishes exceptions raised on Windows
        /// Forms threads.
        /// </summary>
        protected static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Diagnostic.PublishException(e.Exception, null);
        }


        public delegate void DriftErrorDelegate(object sender, Exception ex);

        public void LaunchDriftErrorEvent(object sender, Exception ex)
        {
            this.DriftError(sender, ex);
        }

        private static bool IsDriftError(string errorMessage)
        {
            short errorCode = 0;
            return IsDriftError(errorMessage, ref errorCode);
        }

        /// <summary>
        /// Returns true when the message starts with "DRIFT" and puts the number between the first
        /// pair of parentheses into error, so "DRIFT failed (12) text" yields 12. A missing or
        /// unparsable number leaves error at 0.
        /// </summary>
        private static bool IsDriftError(string errorMessage, ref short error)
        {
            error = 0;
            bool isDriftError = errorMessage.StartsWith("DRIFT");
            if (isDriftError)
            {
                string[] strCodes = errorMessage.Split(new char[]{'(', ')'});
                if (strCodes.Length > 1)
                {
                    try
                    {
                        error = Convert.ToInt16(strCodes[1]);
                    }
                    catch 
                    {
                        error = 0;
                    }
                }
            }
            return isDriftError;
        }


        /// <summary>
        /// End-session sets the host signal that IsHostReady waits on. Start-session clears both
        /// ready flags and resets both signals, so the next reads wait again.
        /// </summary>
        public void OnGotDRIFTMessage(object sender, _DSessionEvents_GotDRIFTMessageEvent msgEvent)
        {
            if (msgEvent != null)
            {
                switch ((enumDispatchMsg)msgEvent.message)
                {
                    case enumDispatchMsg.enumEndSession:
                        mGotHostSignal.Set();
                        break;
                    case enumDispatchMsg.enumStartSession:
                        mIsScreenReady = false;
                        mGotDataSignal.Reset();
                        mIsHostReady = false;
                        mGotHostSignal.Reset();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each listed data event confirms its ack, which releases the IsScreenReady wait if the
        /// ack matches; forms mode also turns on field support. Other values are ignored.
        /// </summary>
        public void OnGotData(object sender, _DSessionEvents_GotDataEvent axEvent)
        {
            if (axEvent != null)
            {
                switch ((enumAckReturn)axEvent.extraInfo)
                {
                    case enumAckReturn.enumReceiveData:
                        ConfirmAck(axEvent.ack, "Got Data");
                        break;
                    case enumAckReturn.enumStartForms:
                        mSupportsFields = true;
                        ConfirmAck(axEvent.ack, "Forms Mode");
                        break;
                    case enumAckReturn.enumTimeOut:
                        ConfirmAck(axEvent.ack, "Host TimeOut");
                        break;
                    case enumAckReturn.enumReceiveString:
                        ConfirmAck(axEvent.ack, "Text Data");
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// A forms response starts a new ack cycle if the screen was ready or the data signal is
        /// already set. A string response, unless a function key is pending, waits 200 ms and then
        /// confirms whatever ack the control now holds.
        /// </summary>
        public void OnGotResponse(object sender, _DSessionEvents_GotResponseEvent responseEvent)
        {
            if (responseEvent != null)
            {
                switch ((enumRTMMsg)responseEvent.rType)
                {
                    case enumRTMMsg.enumRTMForms:
                        if (mIsScreenReady || (mIsHostReady && mGotDataSignal.WaitOne(0, false)))
                        {
                            IsScreenReady = false;
                        }
                        break;
                    case enumRTMMsg.enumRTMString:
                        if (!mIsFunctionKeyPending)
                        {
                            Thread.Sleep(200);
                            ConfirmAck((short)InvokeAxPropertyMethod(AxSessionForm.enumProperty.PROP_ACK),
                                "Last Char");
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Any ack clears the pending function key. Only an ack equal to mDataAck lowers the
        /// counter and sets the data signal; any other ack is traced and ignored.
        /// </summary>
        private void ConfirmAck(short ackNumber, string message)
        {
            this.mIsFunctionKeyPending = false;
            if (ackNumber == this.mDataAck)
            {
                this.mDataAck--;
                mGotDataSignal.Set();
            }
            else
            {
                Diagnostic.TraceVerbose(TraceCategory.TEXT, this.Session.Adapter, null,
                    string.Format("ConfirmAck: Unexpected ACK {0} received. Expected {1}. ACK ignored", ackNumber, this.mDataAck));
            }
        }
    }
}
