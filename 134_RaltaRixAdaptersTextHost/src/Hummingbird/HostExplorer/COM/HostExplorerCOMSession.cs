/*
 * Drives one emulator session through late-bound COM calls. Connecting goes through the base
 * class, then resolves the area and screen COM types once per process and reads the terminal mode.
 * Keys are turned into strings and sent with the host object's Keys method, while screen text and
 * the cursor are read or set through the host's Text and Selection properties. Cursor positions
 * are 1-based offsets counted row by row and are converted to and from a 1-based row and column.
 */
using comEx  = System.Runtime.InteropServices.COMException;
using RaltaRix.Adapters.Text.NativeInterfaces;

namespace RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.COM
{
    public class HostExplorerCOMSession : RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.Common.HostExplorerCOMBase
    {
        #region Private members

        /// <summary>
        /// Turns HostKeys and Windows Forms Keys values into the key strings sent by SendKeyString.
        /// </summary>
        private RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.COM.HostExplorerCOMHostKeysConverter mKeysConverter;
        /// <summary>
        /// Copied from the adapter. When true, a COM failure while reading screen text restarts the
        /// emulator instead of throwing.
        /// </summary>
        private bool mAutoRestartEmulator = false;

        /// <summary>
        /// Static, so the area and screen types are looked up once and shared by every session in
        /// the process.
        /// </summary>
        private static global::System.Type mHostExAreaType;
        private static global::System.Type mHostExScreenType;
        /// <summary>
        /// Set fresh on every cursor read or write from the host's Selection property and its
        /// Parent, so nothing relies on earlier values.
        /// </summary>
        private object mHostExAreaInstance;
        private object mHostExScreenInstance;
        /// <summary>
        /// Read by GetTerminalMode on every connect. When the value is 2, both Enter paths send the
        /// Return command instead of a key string. It stays 0 if the read never succeeds.
        /// </summary>
        private short mTerminalMode;

        #endregion

        #region Constructors

        public HostExplorerCOMSession(string sessionName,
                                      RaltaRix.Adapters.Text.Utilities.TextScreenDefinition screenDefinition,
                                      bool supportsAsyncNotfication,
                                      bool autoRestartEmulator)
            : base(sessionName, screenDefinition, supportsAsyncNotfication)
        {
            mKeysConverter = new RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.COM.HostExplorerCOMHostKeysConverter();
            mSessionName = sessionName;
            mAutoRestartEmulator = autoRestartEmulator;
        }

        #endregion

        #region NativeSession Abstract Member Implementation

        public override void InternalConnect()
        {
            // The base call must come first: it creates the application and host objects that
            // GetTerminalMode queries.
            base.InternalConnect();
            if (mHostExAreaType == null)
            {
                mHostExAreaType = global::System.Type.GetTypeFromCLSID(new global::System.Guid("368D865A-AFFA-11D3-8243-00104B9C562E"));
                mHostExScreenType = global::System.Type.GetTypeFromCLSID(new global::System.Guid("368D8658-AFFA-11D3-8243-00104B9C562E"));
            }
            GetTerminalMode();
        }


        protected override RaltaRix.Adapters.Text.NativeClasses.NativeScreen CreateNativeScreen(RaltaRix.Adapters.Text.NativeClasses.NativeSession session)
        {
            return new HostExplorerCOMScreen(this);
        }

        public override void SendKey(RaltaRix.Adapters.Text.Utilities.HostKeys key)
        {
            // Keypad_Enter in mode 2 goes through RunCmd with "Return". Every other key, in any
            // mode, is converted to a string and typed at the cursor.
            if (mTerminalMode == 2 && key == RaltaRix.Adapters.Text.Utilities.HostKeys.Keypad_Enter)
            {
                SendCommand("Return");
                return;
            }
            SendKeyString((string)mKeysConverter.ConvertTo(key, typeof(string)));
        }

        /// <summary>
        /// Send key as a string of printable characters that can be combined with unprintable characters
        /// </summary>
        /// <param name="key"></param>
        public override void SendKeyString(string key)
        {
            SendTextToCurrentPosition(key);
        }


        public override void SendWin32Key(global::System.Windows.Forms.Keys key)
        {
            // Mirrors SendKey for Windows Forms keys: Enter in mode 2 becomes the Return command.
            if (mTerminalMode == 2 && key == global::System.Windows.Forms.Keys.Enter)
            {
                SendCommand("Return");
                return;
            }
            SendKeyString((string)mKeysConverter.ConvertTo(key, typeof(string)));
        }

        #endregion

        #region Internal methods

        internal void SendCommand(string text)
        {
            // The application instance serves as the connected marker, while the command itself is
            // invoked on the host object.
            if (mHostExApplicationInstance != null)
            {
                try
                {
                    mHostExHostType.InvokeMember("RunCmd", global::System.Reflection.BindingFlags.InvokeMethod,
                        null, mHostExHostInstance, new object[] { text });
                }
                catch (global::System.Exception ex)
                {
                    // Every failure is logged and then rethrown unchanged, so callers still see
                    // the original exception.
                    RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
                    throw;
                }
            }
            else
            {
                throw new NativeException(0, NativeExceptionType.None, "HostExApplication object not created");
            }
        }

        internal void SendTextToCurrentPosition(string text)
        {
            if (mHostExApplicationInstance != null)
            {
                try
                {
                    mHostExHostType.InvokeMember("Keys", global::System.Reflection.BindingFlags.InvokeMethod,
                        null, mHostExHostInstance, new object[] { text });
                }
                catch (global::System.Exception ex)
                {
                    RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
                    throw;
                }
            }
            else
            {
                throw new NativeException(0, NativeExceptionType.None, "HostExApplication object not created");
            }
        }

        internal string GetScreenText()
        {
            object txt = null;

            if (mHostExApplicationInstance != null)
            {
                try
                {
                    // Read as a property through late binding, so the result arrives as object and
                    // is type-checked below.
                    txt = mHostExHostType.InvokeMember("Text",
                        global::System.Reflection.BindingFlags.GetProperty, null, mHostExHostInstance, null);
                }
                catch (global::System.Exception ex)
                {
                    // Only COM and reflection-invocation failures can lead to a restart or the
                    // shutdown error. Any other exception, and any failure while not Connected,
                    // falls through to the blank screen.
                    if (ex is comEx || ex is global::System.Reflection.TargetInvocationException)
                    {
                        // check if connected or not. It may not be connected if it is already
                        // disconnected by the Hummingbird Emulator.
                        if (Connected)
                        {
                            if (mAutoRestartEmulator)
                            {
                                RaltaRix.Diagnostics.Diagnostic.TraceInfo(RaltaRix.Diagnostics.TraceCategory.TEXT,
                                    Adapter, null, "get_Text caught a COM exception.  Restarting emulator...");
                                // force a restart and return a blank screen
                                InternalDisconnect();
                                // InternalDisconnect lowered the open-session count and cleared
                                // the application instance, so this creates a new application
                                // object, starts the session again and counts it back in.
                                InternalConnect();
                            }
                            else
                            {
                                throw new NativeException(0, NativeExceptionType.None, "Hummingbird HostExplorer COM Adapter has been shutdown");
                            }
                        }
                    }
                    // Blank fallback sized from the screen definition, so callers still get a
                    // full-length screen. For example, 24 rows by 80 columns gives 1920 spaces.
                    return new string(' ', (mScreenDefinition.Rows * mScreenDefinition.Columns));
                }
                if (txt != null && txt is string)
                {
                    string txtReturn = txt as string;
                    // Newlines are removed so the result is one continuous row-major string that
                    // position offsets can index directly.
                    txtReturn = txtReturn.Replace("\n", "");
                    return txtReturn;
                }
                else
                {
                    throw new NativeException(0, "get_Text returned a type other than string");
                }
            }
            else
            {
                throw new NativeException(0, NativeExceptionType.None, "HostExApplication object not created");
            }
        }

        internal void SetCursorPosition(int position)
        {
            int row = 1;
            int col = 1;
            // Converts the 1-based position to 0-based first. With 80 columns, 161 becomes 160,
            // giving row 160/80+1 = 3 and column 160-2*80+1 = 1, while 80 becomes 79 and stays on
            // row 1 at column 80.
            position--;
            if (position >= Columns)
            {
                row = ((position / Columns) + 1);
                col = (position - ((row - 1) * Columns)) + 1;
            }
            else
            {
                row = 1;
                col = position + 1;
            }

            // The host's Selection gives an area object, and its Parent gives the screen object
            // whose Row and Col place the cursor.
            mHostExAreaInstance = mHostExHostType.InvokeMember("Selection", global::System.Reflection.BindingFlags.GetProperty, null, mHostExHostInstance, null);
            mHostExScreenInstance = mHostExAreaType.InvokeMember("Parent", global::System.Reflection.BindingFlags.GetProperty, null, mHostExAreaInstance, null);
            if (mHostExScreenInstance != null)
            {
                try
                {
                    // Row is set before Col. Any exception from either set is ignored, so a
                    // rejected position leaves the cursor where the emulator has it.
                    mHostExScreenType.InvokeMember("Row", global::System.Reflection.BindingFlags.SetProperty, null, mHostExScreenInstance, new object[] { row });
                    mHostExScreenType.InvokeMember("Col", global::System.Reflection.BindingFlags.SetProperty, null, mHostExScreenInstance, new object[] { col });
                }
                catch (global::System.Exception)
                {
                }
            }
            else
            {
                throw new NativeException(0, NativeExceptionType.None, "Application object not created");
            }
        }

        internal void CopyTextToScreen(int position, string text)
        {
            // The cursor has to be moved first, because the text is typed at the current position.
            SetCursorPosition(position);
            SendTextToCurrentPosition(text);
        }

        internal int GetCursorPosition()
        {
            int row = 0;
            int col = 0;

            mHostExAreaInstance = mHostExHostType.InvokeMember("Selection", global::System.Reflection.BindingFlags.GetProperty, null, mHostExHostInstance, null);
            mHostExScreenInstance = mHostExAreaType.InvokeMember("Parent", global::System.Reflection.BindingFlags.GetProperty, null, mHostExAreaInstance, null);
            if (mHostExScreenInstance != null)
            {
                try
                {
                    row = (short)mHostExScreenType.InvokeMember("Row", global::System.Reflection.BindingFlags.GetProperty, null, mHostExScreenInstance, null);
                    col = (short)mHostExScreenType.InvokeMember("Col", global::System.Reflection.BindingFlags.GetProperty, null, mHostExScreenInstance, null);
                }
                catch (global::System.Exception ex)
                {
                    if (ex is comEx || ex is global::System.Reflection.TargetInvocationException)
                    {
                        // A COM or invocation failure reports position 1, the top-left cell.
                        return 1;
                    }
                }
            }
            else
            {
                throw new NativeException(0, NativeExceptionType.None, "Application object not created");
            }
            // The inverse of SetCursorPosition: row 3, column 1 with 80 columns gives (2*80)+1 =
            // 161.
            row = row - 1;
            return ((row * Columns) + col);
        }

        internal void GetTerminalMode()
        {
            if (mHostExApplicationInstance != null)
            {
                try
                {
                    // Read once per connect. A missing or non-short value only logs an error and
                    // leaves the previous mode in place.
                    object terminalModeObj = mHostExHostType.InvokeMember("TerminalMode",
                        global::System.Reflection.BindingFlags.GetProperty, null, mHostExHostInstance, null);
                    if (terminalModeObj != null && terminalModeObj is short)
                    {
                        mTerminalMode = (short)terminalModeObj;
                        RaltaRix.Diagnostics.Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.TEXT, Adapter, null,
                            string.Format("GetTerminalMode: Terminal mode retreived from emulator: {0}", mTerminalMode));
                    }
                    else
                    {
                        RaltaRix.Diagnostics.Diagnostic.TraceError(RaltaRix.Diagnostics.TraceCategory.TEXT, Adapter, null,
                            "GetTerminalMode: Unable to obtain terminal mode");
                    }
                }
                catch (global::System.Exception ex)
                {
                    // Failures are logged but not rethrown, so a connect still completes without a
                    // terminal mode.
                    RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
                }
            }
            else
            {
                RaltaRix.Diagnostics.Diagnostic.TraceError(RaltaRix.Diagnostics.TraceCategory.TEXT, Adapter, null,
                    "GetTerminalMode: Unable to obtain terminal mode - host application instance is null");
            }
        }


        #endregion

    }

}
