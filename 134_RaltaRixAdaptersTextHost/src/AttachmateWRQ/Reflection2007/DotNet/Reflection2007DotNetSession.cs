/*
 * Wraps a Reflection IBM terminal as a NativeSession for connecting, reading screen text, cursor
 * and fields, and sending keys. InternalConnect and Disconnect marshal themselves onto the
 * Synchronizer thread, find or start the Reflection application on the adapter's port, find or
 * create the terminal for the session file, hook its events and connect. Every read or send first
 * calls VerifyInitialized, which polls Connected, and reads wait for the host to settle through
 * GetSettledScreen. A static counter lets OnBeforeSendKey tell keys sent by SendKeyString from
 * keys typed by a user, which are raised as intercepted keystrokes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Attachmate.Reflection.Emulation.IbmHosts;
using Attachmate.Reflection.Framework;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.Utilities;
using Attachmate.Reflection;
using Diagnostic = RaltaRix.Diagnostics.Diagnostic;
using IView = Attachmate.Reflection.UserInterface.IView;
using IFrame = Attachmate.Reflection.UserInterface.IFrame;
using RaltaRix.Utils;
using System.Threading;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection2007.DotNet
{
    /// <summary>
    /// Wraps a Reflection Session object
    /// </summary>
    public class Reflection2007DotNetSession : NativeSession
    {
        /// <summary>
        /// Supplies PortNumber, SessionName and the screen settle timings, and is stopped when the
        /// terminal closes outside Disconnect.
        /// </summary>
        private Reflection2007DotNetAdapter mParentAdapter;
        /// <summary>
        /// Set by GetReflectionInstance; null when the application could not be created, which
        /// makes InternalConnect throw.
        /// </summary>
        private Attachmate.Reflection.Framework.Application mReflectionApp;
        /// <summary>
        /// Assigned by GetExistingControl or from CreateControl; Connected is false while it is
        /// null.
        /// </summary>
        private IIbmTerminal mIbmTerminal;
        /// <summary>
        /// Holds only a view this class created in HandleSessionView, so Disconnect closes that
        /// view and leaves views that already existed alone.
        /// </summary>
        private IView mSessionView;
        private Reflection2007DotNetHostKeysConverter mKeysConverter;
        /// <summary>
        /// True while Disconnect runs, so OnClosed, raised when the view closes, does not stop the
        /// parent adapter.
        /// </summary>
        private bool mDisconnecting = false;
        /// <summary>
        /// Static, so the count is shared by every instance of this class; SendKeyString adds one
        /// per call and OnBeforeSendKey takes one off per event, never below zero.
        /// </summary>
        private static int sendKeyCount;
        public override bool Connected
        {
            // Each read also calls GetExistingControl, which queries the application's controls
            // again and may replace mIbmTerminal, so this is more than a field check.
            get { return mIbmTerminal != null && GetExistingControl() && mIbmTerminal.IsConnected; }
        }
        /// <summary>
        /// Non-empty only when this session started the program itself; Disconnect stops the
        /// program only in that case.
        /// </summary>
        private Guid mReflectionInstanceId = Guid.Empty;

        #region Constructors

        public Reflection2007DotNetSession(Reflection2007DotNetAdapter parentAdapter)
            : base(parentAdapter.ScreenDefinition, parentAdapter.SupportsAsyncNotification)
        {
            mParentAdapter = parentAdapter;
            mKeysConverter = new Reflection2007DotNetHostKeysConverter();
            UpdateScreenOnKeyPress = true;
        }
        #endregion

        #region Methods

        public override void InternalConnect()
        {
            // Re-runs itself through Synchronizer and returns, so the body below executes only
            // when no invoke is required.
            if (Synchronizer.InvokeRequired)
            {
                Synchronizer.Invoke(new MethodInvoker(InternalConnect), null);
                return;
            }
            // First tries to attach to an application already on the port; only if that fails is
            // the program started and the attach retried.
            if (!GetReflectionInstance())
            {
                try
                {
                    mReflectionInstanceId = MyReflection.StartProgram(mParentAdapter.PortNumber);
                    GetReflectionInstance();
                }
                catch (Exception ex)
                {
                    // A failed start is only published; whether connecting goes on is decided by
                    // the null check that follows.
                    Diagnostic.PublishException(ex);
                }
                if (mReflectionApp == null)
                {
                    throw new ApplicationException(string.Format("Fatal error attempting to connect to \"{0}\"", mParentAdapter.SessionName));
                }
            }
            // Reuses a terminal already open for the session file; otherwise asks the application
            // to create one, which must be an IIbmTerminal.
            if (!GetExistingControl())
            {
                object control = mReflectionApp.CreateControl(mParentAdapter.SessionName);
                if (control == null)
                {
                    Diagnostic.TraceError(TraceCategory.TEXT, Adapter, null, string.Format("InternalConnect: Error obtaining terminal object from session {0}", mParentAdapter.SessionName));
                    throw new ApplicationException(string.Format("Fatal error attempting to connect to \"{0}\"", mParentAdapter.SessionName));
                }
                else if (control is IIbmTerminal)
                {
                    mIbmTerminal = control as IIbmTerminal;
                }
                else
                {
                    Diagnostic.TraceError(TraceCategory.TEXT, Adapter, null, string.Format("InternalConnect: Terminal object with type other than IbmTerminal defined for session {0}", mParentAdapter.SessionName));
                    throw new ApplicationException(string.Format("Fatal error attempting to connect to \"{0}\"", mParentAdapter.SessionName));
                }
            }
            // Handlers go on before Connect below; OnClosed, OnNewScreenReady and OnBeforeSendKey
            // carry the behaviour, the other handlers are empty.
            mIbmTerminal.AfterConnect += new EventHandler(OnAfterConnect);
            mIbmTerminal.Closed += new EventHandler(OnClosed);
            mIbmTerminal.BeforeDisconnect += new EventHandler(mIbmTerminal_BeforeDisconnect);
            mIbmTerminal.Screen.ScreenSettleTime = 10;
            mIbmTerminal.Screen.NewScreenReady += new EventHandler(OnNewScreenReady);
            mIbmTerminal.Screen.BeforeSendControlKey += new BeforeSendControlKeyEventHandler(OnBeforeSendControlKey);
            mIbmTerminal.Screen.BeforeSendKey += new BeforeSendKeyEventHandler(OnBeforeSendKey);
            mIbmTerminal.Screen.ScreenChanged += new EventHandler(Screen_ScreenChanged);
            // The frame is made visible and a view arranged before the terminal is connected.
            HandleSessionView();
            if (!Connected)
            {
                mIbmTerminal.Connect();
                // Connected is checked again after Connect; still false is treated as a fatal
                // error rather than retried.
                if (!Connected)
                {
                    throw new ApplicationException(string.Format("Fatal error attempting to connect to \"{0}\"", mParentAdapter.SessionName));
                }
            }
            // Waits with fixed values here, while later reads use the adapter's
            // ScreenSettleTimeout and ScreenSettleTime through GetSettledScreen.
            mIbmTerminal.Screen.WaitForHostSettle(5000, 1500);
        }

        private void mIbmTerminal_BeforeDisconnect(object sender, EventArgs e)
        {
        }

        private void Screen_ScreenChanged(object sender, EventArgs e)
        {
        }

        ///<inheritdoc/>
        protected override NativeScreen CreateNativeScreen(NativeSession session)
        {
            // The session argument is not used; the screen is always bound to this instance.
            return new Reflection2007DotNetScreen(this);
        }

        public override void Disconnect()
        {
            // Traced before the thread check, so a marshalled call logs this line twice, once on
            // each thread.
            Diagnostic.TraceVerbose(TraceCategory.TEXT, Adapter, null, "Disconnect Reflection2007DotNetSession");
            if (Synchronizer.InvokeRequired)
            {
                Synchronizer.Invoke(new MethodInvoker(Disconnect), null);
                return;
            }
            try
            {
                // Raised before the view closes, so a Closed event this triggers does not stop the
                // parent adapter; it is cleared after the try, even when an exception was
                // published.
                mDisconnecting = true;
                if (mSessionView != null)
                    mSessionView.Close(CloseOption.CloseNoSave);
                if (mReflectionInstanceId != Guid.Empty)
                {
                    MyReflection.StopProgram(mReflectionInstanceId);
                }
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
            }
            mDisconnecting = false;
        }

        /// <summary>
        /// Sends a control sequence to the host session as a key string.
        /// </summary>
        /// <param name="controlSequence">the control sequence to send</param>
        public override void SendControlSequence(string controlSequence)
        {
            // Control sequences go out as ordinary key strings, so they are counted in
            // sendKeyCount like text.
            SendKeyString(controlSequence);
        }

        /// <summary>
        /// Translates an RaltaRix <see cref="HostKeys"/> enumeration value to a Reflection 2007
        /// <see cref="ControlKeyCode"/> and transmits the key to the host session.
        /// </summary>
        /// <param name="key">an RaltaRix <see cref="HostKeys"/> value.  The key value is translated to a native Reflect <see cref="ControlKeyCode"/>
        /// value before being transmitted to the host session.</param>
        public override void SendKey(HostKeys key)
        {
            // Goes through the key converter and SendControlKey, which does not touch
            // sendKeyCount.
            SendControlKey(key);
        }

        /// <summary>
        /// Sends a String to the host session Keyboard.
        /// </summary>
        /// <param name="key">the string to send to the host's keyboard buffer</param>
        /// <remarks>Wrapper uses session's ibmTerminal reference to send the key.
        /// The entire string is sent as one single concatenated string.</remarks>
        public override void SendKeyString(string key)
        {
            VerifyInitialized();
            Diagnostic.TraceVerbose(TraceCategory.TEXT, Adapter, null, "SendKeyString: Sending key {0} to emulator", key);
            // Counted before sending, so OnBeforeSendKey treats the resulting key event as this
            // session's own and does not report it as intercepted.
            sendKeyCount++;
            // A non-Normal return code is only traced, never thrown, so callers cannot see a
            // failed send.
            HandleReturnCode(mIbmTerminal.Screen.SendKeys(key), "SendKeyString");
        }

        /// <summary>
        /// Translates a Win32 <see cref="Keys"/> value to a <see cref="ControlKeyCode"/> value
        /// and transmits the key to the host session.
        /// </summary>
        /// <param name="key">a Win32 <see cref="Keys"/> value.  The key value is translated to a native Reflect <see cref="ControlKeyCode"/>
        /// value before being transmitted to the host session.</param>
        public override void SendWin32Key(Keys key)
        {
            // Win32 keys take the same converter path as HostKeys.
            SendControlKey(key);
        }

        /// <summary>
        /// No op for this implementation of the native wrapper
        /// </summary>
        public override void SendInterceptedKeyString(string key)
        {
        }

        /// <summary>
        /// Gets the screen text.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="NativeException">if the session is not connected.</exception>
        internal string GetScreenText()
        {
            // Waits for a connection, or throws NativeException, before any read.
            VerifyInitialized();
            string screenText = string.Empty;
            IIbmScreen currentScreen = GetSettledScreen();
            // A zero screen size leaves the result as an empty string; errors inside the read also
            // return an empty string.
            if (currentScreen.Columns > 0 && currentScreen.Rows > 0)
            {
                try
                {
                    // using Text method as it returns NULL chars as blank spaces (" ")
                    // GetString() treats NullString and NullChar as terminators so it will stop scanning at the first instance of either value
                    screenText = currentScreen.GetText(1, 1, currentScreen.ScreenCoordinateToIndex(currentScreen.Rows, currentScreen.Columns));
                }
                catch (ArgumentOutOfRangeException)
                {
                    Diagnostic.TraceError(TraceCategory.TEXT, Adapter, null, $"GetScreenText: Invalid screen bounds specified for GetText: 1,1 - {currentScreen.Rows},{currentScreen.Columns}");
                }
                catch(Exception ex)
                {
                    Diagnostic.PublishException(ex);
                }
            }
            return screenText;
        }

        internal void SetCursorPosition(int position)
        {
            VerifyInitialized();
            Diagnostic.TraceVerbose(TraceCategory.TEXT, Adapter, null, "SetCursorPosition: Setting position {0}", position);
            // The position is passed to MoveCursorTo unchanged; failures are traced by
            // HandleReturnCode, not thrown.
            HandleReturnCode(mIbmTerminal.Screen.MoveCursorTo(position), "SetCursorPosition");
        }
        /// <summary>
        /// Moves the cursor to the given position and sends the text to the host session.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="text"></param>
        internal void CopyTextToScreen(int position, string text)
        {
            // Cursor first, then typing, so the text starts at position; it is counted in
            // sendKeyCount through SendKeyString.
            SetCursorPosition(position);
            SendKeyString(text);
        }

        /// <summary>
        /// Queries the host session for the cursor position
        /// </summary>
        /// <returns></returns>
        internal int GetCursorPosition()
        {
            // Returned unchanged when the coordinate conversion fails.
            int position = 1;
            VerifyInitialized();
            IIbmScreen currentScreen = GetSettledScreen();
            try
            {
                position = currentScreen.ScreenCoordinateToIndex(currentScreen.CursorRow, currentScreen.CursorColumn);
            }
            catch (ArgumentOutOfRangeException)
            {
                Diagnostic.TraceError(TraceCategory.TEXT, Adapter, null,
                    $"GetScreenText: Invalid cursor position while converting position coordinates to index: {currentScreen.CursorRow},{currentScreen.CursorColumn}");
            }
            catch(Exception ex)
            {
                Diagnostic.PublishException(ex);
            }
            return position;
        }

        /// <summary>
        /// returns an FieldCollection which describes the screens map 
        /// (are the sent color, foreground, back ground, char position, etc).
        /// </summary>
        /// <returns></returns>
        internal FieldCollection QueryFields()
        {
            // Always returns a collection; it stays empty when fields are unsupported, outside
            // design mode, or when the query fails.
            var fc = new FieldCollection();
            // Only run the queries if we are in design mode since the collection is saved to disk.
            if (!SupportsFields)
            {
                Diagnostic.TraceVerbose(TraceCategory.TEXT, Adapter, null, "QueryFields: Fields query skipped because the session type does not support fields");
            }
            else if(!Designing)
            {
                Diagnostic.TraceVerbose(TraceCategory.TEXT, Adapter, null, "QueryFields: Fields query skipped because the adapter is not in design mode");
            }
            else
            {
                VerifyInitialized();
                IIbmScreen currentScreen = GetSettledScreen();
                try
                {
                    // Only FieldType.Modifiable fields are requested from the screen.
                    HostField[] fields = currentScreen.GetFields(FieldType.Modifiable);
                    if (fields != null)
                    {
                        foreach (HostField field in fields)
                        {
                            // A field whose conversion fails is traced or published and skipped,
                            // and the loop goes on with the next one.
                            try
                            {
                                // using GetFields call instead of IIbmScreen.FirstField -> IIbmScreen.NextField loop
                                // as other calls are throwing exceptions
                                int fieldPosition = currentScreen.ScreenCoordinateToIndex(field.StartRow, field.StartColumn);
                                // The HostField itself is passed as the raw attribute data,
                                // together with this session's Screen.
                                var clientField = new Reflection2007DotNetField(fieldPosition, field.Length, Screen, field);
                                Diagnostic.TraceVerbose(TraceCategory.TEXT, Adapter, null, "QueryFields: Found field at position={0}, length={1}, visible={2}, protected={3}, highIntensity={4}",
                                     clientField.Position, clientField.Length, clientField.Visible, clientField.Protected, clientField.HighIntensity);
                                fc.AddField(clientField);
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                Diagnostic.TraceError(TraceCategory.TEXT, Adapter, null,
                                    $"QueryFields: Invalid field start position while converting position coordinates to index: {field.StartRow},{field.StartColumn}");
                            }
                            catch(Exception ex)
                            {
                                Diagnostic.PublishException(ex);
                            }
                        }
                    }
                    // Reached for both a null and an empty array.
                    if (fields == null || fields.Length == 0)
                    {
                            Diagnostic.TraceVerbose(TraceCategory.TEXT, "QueryFields: No fields found");
                    }
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex);
                }
            }
            return fc;
        }

        #endregion
        #region INativeScreenListener

        private void OnAfterConnect(object sender, EventArgs args)
        {
        }

        private void OnNewScreenReady(object sender, EventArgs e)
        {
            // The handler is named by a string, so renaming OnScreenTextChanged requires changing
            // this literal too.
            SafeInvokeHelper.Invoke(this, "OnScreenTextChanged", null);
        }

        private void OnBeforeSendControlKey(object sender, BeforeSendControlKeyEventArgs e)
        {
        }

        private void OnBeforeSendKey(object sender, BeforeSendKeyEventArgs e)
        {
            //intercept keys sent as result of a SendKey method - cancel should break the chain
            if (sendKeyCount == 0)
            {
                // A zero count means no SendKeyString call is outstanding, so the key is reported
                // with its raw string, HostKeys.None and no modifier.
                string key = e.Key;
                HostModifierKeys modifier = HostModifierKeys.None;
                HostKeys translatedKey = HostKeys.None;
                KeystrokeInterceptedEventArgs ea =
                    new KeystrokeInterceptedEventArgs(key, translatedKey, modifier);
                FireKeystrokeInterceptedEvent(ea);
            }
            else
            {
                // Example: SendKeyString("AB") raises the count to 1; the first BeforeSendKey
                // event brings it back to 0 and the next one is reported as intercepted. The clamp
                // keeps the count from going negative.
                sendKeyCount--;
                if (sendKeyCount < 0)
                {
                    sendKeyCount = 0;
                }
            }
        }

        #endregion

        #region Helper methods

        private void OnClosed(object sender, EventArgs e)
        {
            // Closes started by Disconnect set mDisconnecting, so only other closes reach the
            // parent's Stop.
            if (!mDisconnecting)
                mParentAdapter.Stop(); //Force parent adapter to stop if session is closed externally - ie, user closes session window
        }

        private bool GetReflectionInstance()
        {
            bool result = false;
            try
            {
                // Assigns mReflectionApp directly; if CreateApplication throws, the exception is
                // published, false is returned and the field keeps its previous value.
                mReflectionApp = MyReflection.CreateApplication(mParentAdapter.PortNumber);
                result = mReflectionApp != null;
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
            }
            return result;
        }

        /// <summary>
        /// Attempts to find an existing terminal control for the session file
        /// </summary>
        /// <returns></returns>
        private bool GetExistingControl()
        {
            bool result = false;
            try
            {
                // The session name is used as the file path; the first IIbmTerminal found replaces
                // mIbmTerminal, and with none mIbmTerminal keeps its old value and false is
                // returned.
                var controls = mReflectionApp.GetControlsByFilePath(mParentAdapter.SessionName);
                if (controls != null)
                {
                    foreach (var control in controls)
                    {
                        if (control is IIbmTerminal)
                        {
                            result = true;
                            mIbmTerminal = control as IIbmTerminal;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, including a null mReflectionApp, are published and reported as false.
                Diagnostic.PublishException(ex);
            }
            return result;
        }

        /// <summary>
        /// This code will do its best to determine the users intent wrt cleanroom behavior (visibible or not)
        /// </summary>
        private void HandleSessionView()
        {
            // Nothing happens when the application has no Frame object.
            var frame = mReflectionApp.GetObject("Frame") as IFrame;
            if (frame != null)
            {
                frame.Visible = true;
                if (frame.AllViews.Length > 0)
                {
                    // With existing views, the first terminal view gets focus and mSessionView
                    // stays null, so Disconnect will not close it.
                    foreach (IView v in frame.AllViews)
                    {
                        if (v.Control is IIbmTerminal)
                        {
                            v.Focus();
                            break;
                        }
                    }
                }
                else
                {
                    // With no views, a view is created for this terminal and remembered so
                    // Disconnect can close it.
                    mSessionView = frame.CreateView(mIbmTerminal);
                }
                if (mSessionView != null)
                    mSessionView.Focus();
            }
        }

        /// <summary>
        /// Provides a standardized error message in the event the method call failed.
        /// </summary>
        /// <param name="retCode">the ReturnCode, as returned by the native call into the underlying interop method</param>
        /// <param name="method">the name of the method in the caller scope</param>
        private void HandleReturnCode(ReturnCode retCode, string method)
        {
            // Only traces; callers continue as if the call had succeeded.
            if (retCode != ReturnCode.Normal)
            {
                Diagnostic.TraceError(TraceCategory.TEXT, Adapter, null, "{0}: Result of last operation was {1}", method, retCode);
            }
        }

        /// <summary>
        /// Takes any host key value, using the HostKeysConverter to translate then sends it to the mIbmTerminal.Screen.SendControlKey
        /// method for transmission to the host session
        /// </summary>
        /// <param name="key">the host key; must be either HostKeys or Win32 Keys</param>
        private void SendControlKey(object key)
        {
            // The explicit cast throws InvalidCastException if the converter returns anything
            // other than a ControlKeyCode for the key's type.
            var rawKey = (ControlKeyCode)mKeysConverter.ConvertTo(key, typeof(ControlKeyCode));
            Diagnostic.TraceVerbose(TraceCategory.TEXT, Adapter, null, "SendControlKey: Sending key {0} (type {1}", key, key.GetType());
            HandleReturnCode(mIbmTerminal.Screen.SendControlKey(rawKey), "SendControlKey");
        }

        /// <summary>
        /// Waits briefly for the session to connect and throws a NativeException if it does not.
        /// </summary>
        private void VerifyInitialized()
        {
            // Checks Connected up to 11 times with a 100 ms sleep after each failure, about 1.1
            // seconds at most, then checks once more and throws NoConnection.
            for (int count = 10, i = 0; i <= count; i++)
            {
                if (Connected)
                {
                    break;
                }
                Thread.Sleep(100);
            }
            if (!Connected)
                throw new NativeException(0, NativeExceptionType.NoConnection, "Reflection 2007 not connected");
        }

        /// <summary>
        /// wraps getting the screen ref
        /// </summary>
        /// <returns>the current screen</returns>
        private IIbmScreen GetSettledScreen()
        {
            IIbmScreen currentScreen = null;
            // Returns null when not connected; otherwise blocks until the host settles, using the
            // adapter's timeout and settle time.
            if (Connected)
            {
                currentScreen = mIbmTerminal.Screen;
                currentScreen.WaitForHostSettle(mParentAdapter.ScreenSettleTimeout, mParentAdapter.ScreenSettleTime);
            }
            return currentScreen;
        }

        #endregion
    }
}
