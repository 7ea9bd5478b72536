/*
 * Common target logic for native edit controls driven through window messages. It reads and sets
 * the text limit, the read-only state and the text length. It appends text by moving the caret to
 * the end and replacing the empty selection there. AppendText relies on MaxLength and TextLength
 * and ends by posting EN_CHANGE to the parent. OnWindowsMessageProcessed turns EN_CHANGE command
 * notifications into OnTextChanged.
 */
using Torrovio.Interop;
using Torrovio.RaltaRix.Models.Application;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows.Targets
{
  public abstract class TextBoxBase : Control, ITextBoxBaseTarget
  {
    private const Int32 WM_SETTEXT = 0x000C;
    private const Int32 WM_GETTEXTLENGTH = 0x000E;
    private const Int32 WM_COMMAND = 0x0111;
    private const Int32 EM_SETSEL = 0x00B1;
    private const Int32 EM_SETMODIFY = 0x00B9;
    private const Int32 EM_REPLACESEL = 0x00C2;
    private const Int32 EM_SETLIMITTEXT = 0x00C5;
    private const Int32 EM_SETREADONLY = 0x00CF;
    private const Int32 EM_GETLIMITTEXT = 0x00D5;
    private const Int32 EN_CHANGE = 0x0300;
    private const Int32 GWL_STYLE = -16;
    private const Int32 ES_READONLY = 0x0800;

    public virtual Int32 MaxLength
    {
      get
      {
        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
          "TextBoxBase.get_MaxLength - SendMessage - {0}, msg: EM_GETLIMITTEXT, wParam: 0, lParam: 0",
          WindowHelper.HwndToString(Handle));
        Int32 maxLength = SendMessage(EM_GETLIMITTEXT, 0, 0);
        return maxLength;
      }
      set
      {
        // Values of -1 and above reach EM_SETLIMITTEXT; anything lower throws before a message is
        // sent.
        if (value >= -1)
        {
          Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
            "TextBoxBase.set_MaxLength - SendMessage - {0}, msg: EM_SETLIMITTEXT, wParam: {1}, lParam: 0",
            WindowHelper.HwndToString(Handle), value);
          SendMessage(EM_SETLIMITTEXT, value, 0);
        }
        else
          throw new ArgumentOutOfRangeException("length", value, "Length cannot be less than negative one.");
      }
    }

    public virtual Boolean ReadOnly
    {
      get
      {
        // Read from the ES_READONLY style bit rather than by message; the setter's EM_SETREADONLY
        // updates that same style.
        return (User.GetWindowLong(Handle, GWL_STYLE) & ES_READONLY) != 0;
      }
      set
      {
        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
          "TextBoxBase.set_ReadOnly - SendMessage - {0}, msg: EM_SETREADONLY, wParam: {1}, lParam: 0",
          WindowHelper.HwndToString(Handle), value ? 1 : 0);
        SendMessage(EM_SETREADONLY, value ? 1 : 0, 0);
      }
    }

    public virtual void Clear()
    {
      // Clearing goes through the Text setter inherited from Control, passing null.
      Text = null;
    }

    public virtual Int32 TextLength
    {
      get
      {
        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
          "TextBoxBase.get_TextLength - SendMessage - {0}, msg: WM_GETTEXTLENGTH, wParam: 0, lParam: 0",
          WindowHelper.HwndToString(Handle));
        return SendMessage(WM_GETTEXTLENGTH, 0, 0);
      }
    }

    public virtual void AppendText(String text)
    {
      Int32 length = TextLength;
      StringBuilder sb = new StringBuilder(text);

      Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
        "TextBoxBase.AppendText - SendMessage - {0}, msg: EM_SETSEL, wParam: {1}, lParam: {1}",
        WindowHelper.HwndToString(Handle), length);
      // Equal start and end give an empty selection at the end, so the replacement inserts rather
      // than overwrites; e.g. with "abc" the caret goes to 3, and appending "de" gives "abcde".
      SendMessage(EM_SETSEL, length, length);

      Int32 maxLength = MaxLength;
      // Zero lifts the limit to the control's default maximum while inserting, so the appended
      // text is not cut off; the saved limit is restored afterwards.
      MaxLength = 0;

      Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
        "TextBoxBase.AppendText - SendMessage - {0}, msg: EM_REPLACESEL, wParam: 1, lParam: {1}",
        WindowHelper.HwndToString(Handle), sb);
      // wParam 1 makes the insertion undoable.
      SendMessage(EM_REPLACESEL, 1, sb);

      Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
        "TextBoxBase.AppendText - SendMessage - {0}, msg: EM_SETMODIFY, wParam: 1, lParam: 0",
        WindowHelper.HwndToString(Handle));
      // Marks the control as modified, as typed input would.
      SendMessage(EM_SETMODIFY, 1, 0);

      MaxLength = maxLength;

      Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
        "TextBoxBase.AppendText - PostCommandMessage - {0}, command: EN_CHANGE",
        WindowHelper.HwndToString(ParentHandle));
      // Posted, not sent, to the parent as an EN_CHANGE command, so the change is reported
      // asynchronously like a user edit.
      PostCommandMessage(ParentHandle, EN_CHANGE);
    }

    #region ITargetBase Members
    public override void AddControlMetadata(ControlModel controlModel)
    {
      if (controlModel == null) throw new ArgumentNullException(nameof(controlModel));

      base.AddControlMetadata(controlModel);

      controlModel.Metadata["MaxLength"] = MaxLength;
      controlModel.Metadata["ReadOnly"] = ReadOnly;
    }
    #endregion

    #region IWindowsMessageProcessor Members
    public override void OnWindowsMessageProcessed(WindowsMessageEventArgs args)
    {
      IWindowsMessage message = args.WindowsMessage;

      int windowMessage = message.Msg;
      if (windowMessage == WM_SETTEXT)
      {
        FireWindowsMessageProcessedEvent(args); //text has been added to textbox and must be cached at this stage, not when the wm_command notification is recieved
        // The early return also skips the base handler for WM_SETTEXT.
        return;
      }
      else if (windowMessage == WM_COMMAND)
      {
        // The notification code is the high word of wParam.
        Int32 notificationCode = Conversion.HiWord(message.WParamIpcPtr.ToIntPtr().ToInt32());
        switch (notificationCode)
        {
          case EN_CHANGE:
            Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
              $"{nameof(TextBoxBase)} - Received Command Message - {WindowHelper.HwndToString(message.Hwnd)}, command: EN_CHANGE");
            // EN_CHANGE raises TextChanged; other notification codes go straight to the base
            // handler.
            OnTextChanged(EventArgs.Empty);
            break;
        }
      }

      base.OnWindowsMessageProcessed(args);
    }
    #endregion
  }
}
