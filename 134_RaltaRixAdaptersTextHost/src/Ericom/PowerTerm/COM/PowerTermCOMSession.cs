/*
 * Implements the session operations for the COM route. Keys, control sequences and text all become
 * strings and go to the application's SendRawText method. Screen reads and cursor access use
 * GetRectText, SetCursorPos and the CursorRow/CursorColumn properties, called by late binding on
 * the application object that the base class obtains during connect. Screen positions are 1-based
 * linear offsets over Rows × Columns, mapped to a 1-based row and column. Every operation throws a
 * HostNotConnected NativeException until InternalConnect has set mIApplicationInstance.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using RaltaRix.Design;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Text.Host;
using RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.Common;
using System.Windows.Forms;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.COM
{
    public class PowerTermCOMSession : PowerTermCOMBase
  {
    private HostKeysConverter mKeysConverter;
    private bool mAutoRestartEmulator;

    public PowerTermCOMSession(TextScreenDefinition screenDefinition, bool supportsAsyncNotfication, string sessionName, string powerTermPath, int startupDelay, bool autoRestartEmulator) : base(screenDefinition, supportsAsyncNotfication, sessionName, powerTermPath, startupDelay)
    {
      this.mKeysConverter = new HostKeysConverter();
      this.mAutoRestartEmulator = autoRestartEmulator;
    }

    protected override RaltaRix.Adapters.Text.NativeClasses.NativeScreen CreateNativeScreen(RaltaRix.Adapters.Text.NativeClasses.NativeSession session)
    {
      return new PowerTermCOMScreen(this);
    }

    public override void SendControlSequence(string controlSequence)
    {
      this.SendTextToCurrentPosition(controlSequence);
    }

    public override void SendKey(HostKeys key)
    {
      // HostKeysConverter turns the key into its string form, which is then sent like typed text.
      this.SendKeyString((string) this.mKeysConverter.ConvertTo(key, typeof (string)));
    }

    public override void SendKeyString(string key)
    {
      this.SendTextToCurrentPosition(key);
    }

    public override void SendWin32Key(Keys key)
    {
      // The Keys value becomes a single character, so Keys.Enter (13) is sent as '\r'.
      this.SendKeyString(new string((char) (int) key, 1));
    }

    internal void SendTextToCurrentPosition(string text)
    {
      if (this.mIApplicationInstance != null)
      {
        try
        {
          mIApplicationType.InvokeMember("SendRawText", BindingFlags.InvokeMethod, null, this.mIApplicationInstance, new object[] { text });
        }
        catch (Exception ex)
        {
          // Logs the exception and then rethrows it with throw, which keeps the original stack
          // trace.
          Diagnostic.PublishException(ex);
          throw;
        }
      }
      else
        throw new NativeException(0, NativeExceptionType.HostNotConnected, "Application object not created");
    }

    internal string GetScreenText()
    {
      if (this.mIApplicationInstance != null)
      {
        object result = null;
        try
        {
          result = mIApplicationType.InvokeMember("GetRectText", BindingFlags.InvokeMethod, null, this.mIApplicationInstance, new object[] { 0, 0, this.Rows, this.Columns });
        }
        catch (Exception ex)
        {
          // Any failure of the read returns a blank screen. Only COM or reflection-wrapped
          // failures on a connected session go further: they restart the emulator, or throw if
          // auto-restart is off.
          if (ex is COMException || ex is TargetInvocationException)
          {
            if (this.Connected)
            {
              if (this.mAutoRestartEmulator)
              {
                Diagnostic.TraceInfo(TraceCategory.TEXT, (IDesignComponent) this.Adapter, (System.ComponentModel.IComponent) null, "GetScreenText: Caught a COM exception.  Restarting emulator...");
                this.InternalDisconnect();
                this.InternalConnect();
              }
              else
                throw new NativeException(0, NativeExceptionType.HostNotConnected, "Ericom PowerTerm COM Adapter has been shutdown");
            }
          }
          // The blank screen is Rows × Columns spaces, for example 1920 for 24 × 80, so its length
          // matches a normal read.
          return new string(' ', this.mScreenDefinition.Rows * this.mScreenDefinition.Columns);
        }
        if (result != null && result is string)
        {
          string text = result as string;
          // Removing the line feeds leaves one row-major string that can be indexed by linear
          // position. Only '\n' is removed.
          text = text.Replace("\n", "");
          return text;
        }
        // A null result also reaches this throw, because it fails the string test.
        throw new NativeException(0, "GetScreenText returned a type other than string");
      }
      throw new NativeException(0, NativeExceptionType.HostNotConnected, "Application object not created");
    }

    internal void SetCursorPosition(int position)
    {
      int row = 1;
      int col = 1;
      // Converts to a 0-based offset before the division. With 80 columns, position 81 becomes 80,
      // giving row 80/80 + 1 = 2 and column 80 − 80 + 1 = 1. Position 1 becomes 0, giving row 1
      // and column 1.
      position--;
      if (position >= this.Columns)
      {
        row = position / this.Columns + 1;
        col = position - (row - 1) * this.Columns + 1;
      }
      else
      {
        row = 1;
        col = position + 1;
      }

      if (this.mIApplicationInstance != null)
      {
        try
        {
          // Any failure of SetCursorPos is discarded, so a write that follows lands wherever the
          // cursor already was.
          mIApplicationType.InvokeMember("SetCursorPos", BindingFlags.InvokeMethod, null, this.mIApplicationInstance, new object[] { row, col });
        }
        catch (Exception)
        {
        }
      }
      else
        throw new NativeException(0, NativeExceptionType.HostNotConnected, "Application object not created");
    }

    internal void CopyTextToScreen(int position, string text)
    {
      // The cursor must move first because SendRawText writes at the current cursor position.
      this.SetCursorPosition(position);
      this.SendTextToCurrentPosition(text);
    }

    internal int GetCursorPosition()
    {
      int row = 0;
      int column = 0;
      if (this.mIApplicationInstance != null)
      {
        try
        {
          // The COM properties return boxed shorts, so each value is unboxed as short and then
          // widened to int.
          row = (short) mIApplicationType.InvokeMember("CursorRow", BindingFlags.GetProperty, null, this.mIApplicationInstance, null);
          column = (short) mIApplicationType.InvokeMember("CursorColumn", BindingFlags.GetProperty, null, this.mIApplicationInstance, null);
        }
        catch (Exception ex)
        {
          // COM and reflection failures report position 1, the top-left cell.
          if (ex is COMException || ex is TargetInvocationException)
            return 1;
        }
      }
      else
        throw new NativeException(0, NativeExceptionType.HostNotConnected, "Application object not created");
      // Inverse of SetCursorPosition. With 80 columns, row 2 and column 1 give (2 − 1) × 80 + 1 =
      // 81.
      --row;
      return row * this.Columns + column;
    }
  }
}
