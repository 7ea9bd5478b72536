/*
 * Drives a wIntegrate session through late-bound COM reflection, on top of the connection that
 * wIntegrateCOMBase opens. Connect first runs the base connect, then fetches the session's window
 * object and a display area spanning the whole screen. The screen object created here calls back
 * into the internal read, write and cursor methods. Every kind of key input funnels into one Send
 * call at the current caret, and writing text at a position moves the caret first. Positions are
 * 1-based linear offsets, converted to and from 0-based column and row for the COM calls.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using RaltaRix.Adapters.Text.Host.IBM.wIntegrate.Common;
using RaltaRix.Adapters.Text.Host.IBM.wIntegrate.COM;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.Utilities;

namespace RaltaRix.Adapters.Text.Host.IBM.wIntegrate.COM {
  /// <summary>
  /// Summary description for wIntegrateCOMSession.
  /// </summary>
  public class wIntegrateCOMSession : wIntegrateCOMBase {
    // Type instances representing late bound COM types
    private static Type mIAutoWindowType = null;

    private static Type mIDisplayAreaType = null;

    // Session object related references
    private object mIAutoWindowInstance = null;

    private object mIDisplayAreaInstance = null;

    // Converts Host keys to strings
    private HostKeysConverter mKeysConverter = null;

    public virtual string SessionName {
      get {
        return mSessionName;
      }
    }

    public wIntegrateCOMSession(TextScreenDefinition screenDefinition, bool supportsAsyncNotification,
                                string sessionName)
      : base(screenDefinition, supportsAsyncNotification, sessionName) {
      mKeysConverter = new HostKeysConverter();
    }

    protected override NativeScreen CreateNativeScreen(NativeSession session) {
      // CreateNativeScreen is called by the base NativeAdapter during connect processing,
      // so this is the place to create COM targeted screenobject that derive
      // from NativeScreen
      return new wIntegrateCOMScreen(this);
    }

    /// <summary>
    /// Must run after the base connect, which sets mISessionInstance; the window and display-area
    /// objects obtained here are needed later by screen reads and cursor calls. The display area
    /// spans (0,0) to (Columns-1, Rows-1), for example (0,0)-(79,23) on 24x80.
    /// </summary>
    public override void InternalConnect() {
      base.InternalConnect();

      // The COM types are static and looked up once per process, on the first connect of any
      // session.
      if (mIAutoWindowType == null) {
        mIAutoWindowType = Type.GetTypeFromCLSID(new Guid("{2336DDC4-8DCF-11D1-8E7B-00A024E1383C}"));
        mIDisplayAreaType = Type.GetTypeFromCLSID(new Guid("{C97F14D4-F23D-11D2-894C-00104BB0B2A0}"));
      }

      // get the autowindow for the session
      mIAutoWindowInstance = mISessionType.InvokeMember("Window",
                                                        BindingFlags.GetProperty,
                                                        null,
                                                        mISessionInstance,
                                                        null);

      // Now get the DisplayArea from it covering the whole screen.
      mIDisplayAreaInstance = mIAutoWindowType.InvokeMember("DisplayArea",
                                                            BindingFlags.InvokeMethod,
                                                            null,
                                                            mIAutoWindowInstance,
                                                            new object[] { 0, 0, mScreenDefinition.Columns - 1, mScreenDefinition.Rows - 1 });
    }

    /// <summary>
    /// Control sequences get no special handling; they are sent as plain text at the caret.
    /// </summary>
    public override void SendControlSequence(string controlSequence) {
      SendTextToCurrentPosition(controlSequence);
    }

    /// <summary>
    /// Host keys are turned into their string form by HostKeysConverter and then sent like any
    /// other text.
    /// </summary>
    public override void SendKey(HostKeys key) {
      SendKeyString((string)mKeysConverter.ConvertTo(key, typeof(string)));
    }

    public override void SendKeyString(string key) {
      // We're overriding the inheritor in this case since the
      // wIntegrateCOM API takes a string in this case.
      SendTextToCurrentPosition(key);
    }

    /// <summary>
    /// The Keys value is cast to a single char, so the key code becomes one character; for example,
    /// Keys.Enter (13) becomes a carriage return.
    /// </summary>
    public override void SendWin32Key(Keys key) {
      SendKeyString(new string((char)key, 1));
    }

    /// <summary>
    /// Any failure from Send is published to diagnostics and rethrown unchanged; with no session
    /// object, the call throws a Platform NativeException instead of sending.
    /// </summary>
    internal void SendTextToCurrentPosition(string text) {
      if (mISessionInstance != null) {
        try {
          mISessionType.InvokeMember("Send",
                                     BindingFlags.InvokeMethod,
                                     null,
                                     mISessionInstance,
                                     new object[] {text});
        }
        catch (Exception ex) {
          RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
          throw;
        }
      }
      else {
        throw new NativeException(0, NativeExceptionType.Platform, "Session object not created");
      }
    }

    /// <summary>
    /// Reads the display area's Text property and returns it with every CR and LF removed, so the
    /// result is one unbroken string of screen cells.
    /// </summary>
    internal string GetScreenText() {
      if (mIDisplayAreaInstance != null) {
        object textValue = null;

        try {
          textValue = mIDisplayAreaType.InvokeMember("Text",
                                             BindingFlags.GetProperty,
                                             null,
                                             mIDisplayAreaInstance,
                                             null);
        }
        catch (Exception) {
          // A failing read yields a blank screen of Rows*Columns spaces (1920 for 24x80) instead
          // of an exception, so callers still get a full-size buffer.
          return new string(' ', mScreenDefinition.Rows * mScreenDefinition.Columns);
        }

        // If we got a string back, sanitize it and return it
        if (textValue != null && textValue is string) {
          // Remove any newlines
          var screenText = (textValue as string);
          // LF and CR are removed in separate passes, so CRLF pairs, lone CRs and lone LFs all
          // disappear.
          screenText = screenText.Replace("\n", "");
          screenText = screenText.Replace("\r", "");
          return screenText;
        }

        // Reached when Text returns null or a value that is not a string.
        throw new NativeException(0, "get_Text returned a type other than string");
      }

      throw new NativeException(0, NativeExceptionType.Platform, "DisplayArea object not created");
    }

    /// <summary>
    /// Moves the caret to a 1-based linear position. An exception from MoveCaret is swallowed, so
    /// the move silently does nothing in that case, but a missing window object throws.
    /// </summary>
    internal void SetCursorPosition(int position) {
      // convert from 1 based position to 0 based row/col position
      int row, col;

      // Example with 80 columns: position 81 becomes 80, giving row 1, column 0; position 5
      // becomes 4, giving row 0, column 4.
      position--;
      if (position >= Columns) {
        row = position / Columns;
        col = position - (row * Columns);
      }
      else {
        row = 0;
        col = position;
      }

      if (mIAutoWindowInstance != null) {
        //Call the MoveCaret method on the auto window.
        try {
          // MoveCaret takes the column first, then the row.
          mIAutoWindowType.InvokeMember("MoveCaret",
                                        BindingFlags.InvokeMethod,
                                        null,
                                        mIAutoWindowInstance,
                                        new object[] { col, row });
        }
        catch (Exception) {
        }
      }
      else {
        throw new NativeException(0, NativeExceptionType.Platform, "AutoWindow object not created");
      }
    }

    /// <summary>
    /// Writing relies on Send typing at the caret, so the caret is moved first; the two steps are
    /// separate COM calls.
    /// </summary>
    internal void CopyTextToScreen(int position, string text) {
      SetCursorPosition(position);
      SendTextToCurrentPosition(text);
    }

    /// <summary>
    /// Reads the column and the row as two separate CaretPosition calls and returns row*Columns +
    /// column + 1; for example, row 1, column 5 on 80 columns gives 86.
    /// </summary>
    internal int GetCursorPosition() {
      var row = 0;
      var column = 0;

      if (mIApplicationInstance != null) {
        try {
          column = (int)mIAutoWindowType.InvokeMember("CaretPosition",
                                                       BindingFlags.GetProperty,
                                                       null,
                                                       mIAutoWindowInstance,
                                                       new object[] { wPositionEnum.Column });

          row = (int)mIAutoWindowType.InvokeMember("CaretPosition",
                                                    BindingFlags.GetProperty,
                                                    null,
                                                    mIAutoWindowInstance,
                                                    new object[] { wPositionEnum.Row });
        }
        catch (Exception e) {
          // You can get a targetinvocation exception if HLLAPI is not connected
          // to the session, so don't do the platform error logging thing for this error
          if (e is COMException || e is TargetInvocationException) {
            // COM and invocation failures report position 1, the top-left cell. Other exceptions
            // are swallowed, and the row and column read so far (defaulting to 0) still produce a
            // result below.
            return 1;
          }
        }
      }
      else {
        throw new NativeException(0, NativeExceptionType.Platform, "AutoWindow object not created");
      }

      return ((row * Columns) + column + 1);
    }

    /// <summary>
    /// Argument passed to CaretPosition to select which coordinate it returns.
    /// </summary>
    private enum wPositionEnum {
      Column = 0,

      Row = 1
    }
  }
}
