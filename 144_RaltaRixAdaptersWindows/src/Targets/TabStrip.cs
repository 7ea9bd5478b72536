/*
 * Exposes a native tab control in another process as a target. It reads the tab count and the
 * selection with tab-control messages, copies each tab's text out through a shared-memory buffer,
 * and changes the selection. Setting SelectedIndex sends the parent the same changing and changed
 * notifications that a user click produces. Incoming WM_NOTIFY messages carrying TCN_SELCHANGE
 * raise SelectedIndexChanged. AddControlMetadata and Value both build on the Tabs and
 * SelectedIndex reads.
 */
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.RaltaRix.Models.Application;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows.Targets
{
  [Designer("RaltaRix.Adapters.Windows.Design.TabStripDesigner,RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
  [ToolboxBitmap(typeof(System.Windows.Forms.TabControl))]
  public class TabStrip : Control, ITabStripTarget
  {
    private const Int32 WM_NOTIFY = 0x004E;
    private const Int32 TCM_GETITEMCOUNT = 0x1304;
    private const Int32 TCM_GETCURSEL = 0x130B;
    private const Int32 TCM_SETCURSEL = 0x130C;
    private const Int32 TCN_SELCHANGE = -551;
    private const Int32 TCN_SELCHANGING = -552;
    /// <summary>
    /// Buffer length per tab in characters; one more is added for the terminating null.
    /// </summary>
    private const Int32 MAX_TAB_TEXT_LENGTH = 260;

    protected static readonly Object SelectedIndexChangedEvent = new Object();
    /// <summary>
    /// Hides the inherited event; subscribing also attaches to the window, so its messages start
    /// reaching OnWindowsMessageReceived.
    /// </summary>
    public new event EventHandler SelectedIndexChanged
    {
      add { AttachWindowAndAddEventHandler(SelectedIndexChangedEvent, value); }
      remove { RemoveEventHandler(SelectedIndexChangedEvent, value); }
    }

    public virtual string[] Tabs
    {
      get
      {
        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
          "TabStrip.get_Tabs - SendMessage - {0}, msg: TCM_GETITEMCOUNT, wParam: 0, lParam: 0",
          WindowHelper.HwndToString(Handle));

        // The character set chosen when the window was created decides both the buffer size and
        // how the returned bytes are decoded.
        Boolean isUnicode = CreationCharacterSet == WindowCharacterSet.Unicode;

        Int32 count = SendMessage(TCM_GETITEMCOUNT, 0, 0);
        Int32 maxLength = MAX_TAB_TEXT_LENGTH + 1;
        String[] tabs = new String[count];
        for (Int32 i = 0; i < tabs.Length; i++)
        {
          // Example: 260 + 1 gives 261 characters; a Unicode window needs two bytes each, so 522
          // bytes are allocated.
          Int32 size = maxLength;
          if (isUnicode)
            size *= 2;

          // A new buffer is allocated in the target process for every tab and freed on dispose, so
          // each tab's text is read into its own buffer.
          using (SharedMemory memory = new SharedMemory(size, Process.Pid))
          {
            memory.FreeAllOnDispose = true;
            SendMessage(BrokersInterop.WM_OS_GETTABTEXT, i, memory.Handle);
            tabs[i] = isUnicode ? memory.ReadStringUnicode() : memory.ReadStringAnsi();
          }
        }
        return tabs;
      }
    }

    public virtual Int32 SelectedIndex
    {
      get
      {
        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
          "TabStrip.get_SelectedIndex - SendMessage - {0}, msg: TCM_GETCURSEL, wParam: 0, lParam: 0",
          WindowHelper.HwndToString(Handle));
        // Returns -1 when no tab is selected, which Value turns into an empty string.
        return SendMessage(TCM_GETCURSEL, 0, 0);
      }
      set
      {
        // The upper bound comes from Tabs, which reads every tab's text just to obtain the count.
        if (value < 0 || value >= Tabs.Length)
          throw new ArgumentOutOfRangeException("index");

        // Send notification message
        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
          "TabStrip.set_SelectedIndex - SendNotificationMessage - {0}, code: TCN_SELCHANGING",
          WindowHelper.HwndToString(ParentHandle));
        // TCM_SETCURSEL by itself raises no notification, so the parent gets TCN_SELCHANGING
        // before it and TCN_SELCHANGE after it, in the order a user click produces.
        SendNotificationMessage(ParentHandle, TCN_SELCHANGING);

        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
          "TabStrip.set_SelectedIndex - SendMessage - {0}, msg: TCM_SETCURSEL, wParam: {1}, lParam: 0",
          WindowHelper.HwndToString(Handle), value);
        SendMessage(TCM_SETCURSEL, value, 0);

        // Send notification message
        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
          "TabStrip.set_SelectedIndex - SendNotificationMessage - {0}, code: TCN_SELCHANGE",
          WindowHelper.HwndToString(ParentHandle));
        SendNotificationMessage(ParentHandle, TCN_SELCHANGE);
      }
    }

    #region ITargetBase Members
    public override void AddControlMetadata(ControlModel controlModel)
    {
      if (controlModel == null) throw new ArgumentNullException(nameof(controlModel));

      base.AddControlMetadata(controlModel);

      String[] tabs = Tabs;
      controlModel.Metadata["Count"] = tabs.Length;
      controlModel.Metadata["Tabs"] = tabs;
      controlModel.Metadata["SelectedIndex"] = SelectedIndex;
    }
    #endregion

    #region IWindowsMessageProcessor Members
    public override void OnWindowsMessageReceived(WindowsMessageEventArgs args)
    {
      // When processing is off, the message is skipped here but is still passed to the base class
      // below.
      if (ShouldProcessMessages)
      {
        IWindowsMessage message = args.WindowsMessage;

        switch (message.Msg)
        {
          case WM_NOTIFY:
            // For WM_NOTIFY the lParam carries an NMHDR whose code names the notification; every
            // code other than TCN_SELCHANGE falls through untouched.
            NMHDR nmhdr = (NMHDR)message.LParam;

            switch (nmhdr.code)
            {
              case TCN_SELCHANGE:
                Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
                  "TabStrip - Received Notification Message - {0}, code: TCN_SELCHANGE",
                  WindowHelper.HwndToString(message.Hwnd));
                OnSelectedIndexChanged(EventArgs.Empty);
                break;
            }
            break;
        }
      }
      base.OnWindowsMessageReceived(args);
    }
    #endregion

    protected virtual void OnSelectedIndexChanged(EventArgs args)
    {
      FireEvent(SelectedIndexChangedEvent, args);
    }

    #region Target Members
    public override String Value
    {
      get
      {
        Int32 index = SelectedIndex;
        if (index < 0)
          return String.Empty;
        return Tabs[index];
      }
    }
    #endregion
  }
}
