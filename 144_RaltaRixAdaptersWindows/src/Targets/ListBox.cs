/*
 * Drives a native Win32 list box through window messages. It reads the item count, item text and
 * selection with LB_* messages. When it changes the selection it posts an LBN_SELCHANGE command to
 * the parent, so listeners get the same notification a user change would produce. It simulates
 * clicks at the centre of an item's rectangle. Incoming WM_COMMAND messages carrying LBN_SELCHANGE
 * raise SelectedIndexChanged, and processed messages that alter the list contents schedule one
 * Updated event for the next idle pass through ListControl. SelectedIndex works only on
 * single-select boxes, SelectedIndices and SetSelected only on multi-select ones, and Value
 * chooses between them.
 */
namespace RaltaRix.Adapters.Windows.Targets {

    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Drawing;

    using RaltaRix.Diagnostics;
    using RaltaRix.Interop.External.Windows;
    using RaltaRix.Adapters.Targets;
    using RaltaRix.Runtime;
    using Torrovio.Exceptions;
    using Torrovio.Interop;
    using Torrovio.RaltaRix.Models.Application;

    #endregion

    [ToolboxBitmap(typeof(System.Windows.Forms.ListBox))]
    [Designer("RaltaRix.Adapters.Windows.Design.ListBoxDesigner,RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]

    public class ListBox : ListControl, IListBoxTarget {

      /// <summary>
      /// Win32 list-box style bits and message codes: the style bits are tested against Style, and
      /// the message codes are sent with SendMessage or matched against incoming messages.
      /// </summary>
      private const int LBS_OWNERDRAWFIXED = 0x0010;
      private const int LBS_MULTIPLESEL = 0x0008;
      private const int LBS_EXTENDEDSEL = 0x0800;
      private const int LB_SETSEL = 0x0185;
      private const int LB_SETCURSEL = 0x0186;
      private const int LB_GETSEL = 0x0187;
      private const int LB_GETCURSEL = 0x0188;
      private const int LB_GETTEXT = 0x0189;
      private const int LB_GETTEXTLEN = 0x018A;
      private const int LB_GETCOUNT = 0x018B;
      private const int LB_GETSELCOUNT = 0x0190;
      private const int LB_SETTOPINDEX = 0x0197;
      private const int LB_GETITEMRECT = 0x0198;
      private const int LBN_SELCHANGE = 1;
      private const int LBS_OWNERDRAWVARIABLE = 0x0020;

      /// <summary>
      /// Messages that change the list's contents; OnWindowsMessageProcessed watches for these to
      /// schedule an Updated event.
      /// </summary>
      private const int LB_ADDSTRING = 0x0180;
      private const int LB_INSERTSTRING = 0x0181;
      private const int LB_DELETESTRING = 0x0182;
      private const int LB_RESETCONTENT = 0x0184;
      private const int LB_DIR = 0x018D;
      private const int LB_ADDFILE = 0x0196;
      private const int LB_SETITEMDATA = 0x019A;
      private const int LB_SETCOUNT = 0x01A7;


    #region Properties

      /// <summary>
      /// Asks the window for its item count on every read, so the value always reflects the live
      /// control; -1 from LB_GETCOUNT is raised as an exception rather than returned.
      /// </summary>
      public override int Count {
        get {
          int count = SendMessage(LB_GETCOUNT, 0, 0);
          if (count == -1) {
            throw new BaseApplicationException("LB_GETCOUNT message failed.");
          }

          return count;
        }
      }

      /// <summary>
      /// True when either the multiple-selection or the extended-selection style bit is set; both
      /// modes allow more than one selected item, so both send callers to SelectedIndices and
      /// SetSelected.
      /// </summary>
      public virtual bool MultiSelect {
        get {
          Boolean multi = (Style & LBS_MULTIPLESEL) == LBS_MULTIPLESEL;
          Boolean extended = (Style & LBS_EXTENDEDSEL) == LBS_EXTENDEDSEL;
          return multi || extended;
        }
      }

      public override int SelectedIndex {
        get {
          if (MultiSelect) {
            throw new InvalidOperationException("Cannot use the SelectedIndex property when a list box is multi-select. Use the SetSelected method instead."); 
          }

          Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null, "ListBox.get_SelectedIndex - SendMessage - " + WindowHelper.HwndToString(this.Handle) + ", msg: LB_GETCURSEL, wParam: 0, lParam: 0");
          // In a single-select box with nothing selected this returns -1, which Value later skips.
          return SendMessage(LB_GETCURSEL, 0, 0);
        }

        set {

          //check whether its multiselect/extended select before hand
          if (MultiSelect) {
            throw new InvalidOperationException("Cannot use the SelectedIndex property when a list box is multi-select. Use the SetSelected method instead."); 
          }

          // Only indices 0 to Count-1 are accepted, so -1 cannot be used to clear the selection;
          // with 5 items, values 0 to 4 pass and 5 throws ArgumentOutOfRangeException.
          int count = Count;
          if (value > -1 && value < count) {
            Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null, "ListBox.set_SelectedIndex - SendMessage - " + WindowHelper.HwndToString(this.Handle) + ", msg: LB_SETCURSEL, wParam: 0, lParam: 0");
            if (SendMessage(LB_SETCURSEL, value, 0) == -1) {
              throw new BaseApplicationException("LB_SETCURSEL message failed.");
            }
            Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null, "ListBox.set_SelectedIndex - PostCommandMessage - " + WindowHelper.HwndToString(this.Handle) + ", command: LBN_SELCHANGE");
            // Posted after the selection is set so the parent window is told of the change; the
            // post is asynchronous and this setter does not wait for it to be handled.
            this.PostCommandMessage(ParentHandle, LBN_SELCHANGE);
          }
          else {
            throw new System.ArgumentOutOfRangeException("value", value, "Index is out of range.");
          }
        }
      }

      public virtual int[] SelectedIndices {
        get {
          if (!MultiSelect) {
            throw new InvalidOperationException("Cannot use the SelectedIndices property when a list box is not multi-select. Use the SelectedIndex property instead.");
          }
          // Starts empty so that an empty array is returned when nothing is selected.
          int[] values = new int[0];
          Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null, "ListBox.get_SelectedIndices - SendMessage - " + WindowHelper.HwndToString(this.Handle) + ", msg: LB_GETSELCOUNT, wParam: 0, lParam: 0");
          int SelCount = SendMessage(LB_GETSELCOUNT, 0, 0);
          if (SelCount > 0) {
            int k = 0;
            int items = Count;
            values = new int[SelCount];
            // Scans every item and records those whose LB_GETSEL result is non-zero, filling the
            // array sized from LB_GETSELCOUNT in index order; with items 1 and 3 selected out of 5
            // the result is {1, 3}.
            for (int i = 0; i < items; i++) {
              Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null, $"ListBox.get_SelectedIndices - SendMessage - {WindowHelper.HwndToString(this.Handle)}, msg: LB_GETSEL, wParam: {i}, lParam: 0");
              if (SendMessage(LB_GETSEL, i, 0) != 0) {
                values[k++] = i;
              }
            }
          }
          return values;
        }
        set {
          if (!MultiSelect) {
            throw new InvalidOperationException("Cannot use the SelectedIndices property when a list box is not multi-select. Use the SelectedIndex property instead.");
          }
          int items = Count;
          if (value.Length > -1 && value.Length < items) {
            foreach (int i in value) {
              if (SendMessage(LB_SETSEL, 1, i) == -1) {
                throw new BaseApplicationException("LB_SETSEL message failed.");
              }

              Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null, $"ListBox.set_SelectedIndex - PostCommandMessage - {WindowHelper.HwndToString(this.Handle)}, command: LBN_SELCHANGE");
              // A selection-change command is posted once for each index in the array.
              this.PostCommandMessage(ParentHandle, LBN_SELCHANGE);
            }
          }
          else {
            throw new System.ArgumentOutOfRangeException("value", value, "Index is out of range.");
          }
        }
      }
    
    #endregion

    #region Methods

      /// <summary>
      /// Selects or clears one item in a multi-select box; index must lie in 0 to Count-1, checked
      /// against a fresh Count.
      /// </summary>
      public void SetSelected(int index, bool value) {
        if (!MultiSelect) {
          throw new InvalidOperationException("Cannot use the SetSelected method when a list box is not multi-select. Use the SelectedIndex property instead.");
        }

        if (index < 0 || index >= Count) {
          throw new ArgumentOutOfRangeException("index");
        }

        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null, $"ListBox.SetSelected - SendMessage - {WindowHelper.HwndToString(this.Handle)}, msg: LB_SETSEL, wParam: 1, lParam: {index}");
        // value becomes the wParam flag (1 selects, 0 clears) and index becomes the lParam;
        // LBN_SELCHANGE is then posted to the parent, as in the SelectedIndex setter.
        if (SendMessage(LB_SETSEL, value ? 1 : 0, index) == -1) {
          throw new BaseApplicationException("LB_SETSEL message failed.");
        }
        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null, "ListBox.SetSelected - PostCommandMessage - " + WindowHelper.HwndToString(this.Handle) + ", command: LBN_SELCHANGE");
        this.PostCommandMessage(ParentHandle, LBN_SELCHANGE);
      }
      #endregion

      #region Event Handlers
      /// <summary>
      /// Turns the selection-change notification into the SelectedIndexChanged event when
      /// ShouldProcessMessages is set; the base handler runs in every case so other message
      /// handling still happens.
      /// </summary>
      public override void OnWindowsMessageReceived(WindowsMessageEventArgs args) {
        if (ShouldProcessMessages) {
          switch (args.WindowsMessage.Msg) {
            case WM_COMMAND: 
                  // The notification code sits in the high word of the WM_COMMAND wParam, so
                  // HiWord extracts it before it is compared with LBN_SELCHANGE.
                  int wmCommand = RaltaRix.Interop.External.Windows.Conversion.HiWord(args.WindowsMessage.WParamIpcPtr.ToIntPtr().ToInt32());
                  if (wmCommand == LBN_SELCHANGE) {
                    Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null, "ListBox - Received Command Message - " + WindowHelper.HwndToString(args.WindowsMessage.Hwnd) + ", command: LBN_SELCHANGE");
                    OnSelectedIndexChanged(EventArgs.Empty);
                  }
                  break;
          }
        }
        base.OnWindowsMessageReceived(args);
      }

      public override void OnWindowsMessageProcessed(WindowsMessageEventArgs args) {
        // Only while attached: any message that adds, inserts, deletes, resets or otherwise
        // repopulates items schedules an Updated event, and RaiseUpdatedOnIdle collapses a burst
        // of these into one event.
        if (this.IsAttached) {
          switch (args.WindowsMessage.Msg) {
            case LB_ADDSTRING :
            case LB_INSERTSTRING :
            case LB_DELETESTRING :
            case LB_RESETCONTENT :
            case LB_DIR :
            case LB_ADDFILE :
            case LB_SETITEMDATA :
            case LB_SETCOUNT :
              RaiseUpdatedOnIdle();
              break;
          }
        }
        base.OnWindowsMessageProcessed(args);
      }
      #endregion 

    #region List Box Specific

      /// <summary>
      /// Asks the list to make the item the top visible one; -1 from LB_SETTOPINDEX is raised as an
      /// exception.
      /// </summary>
      public void EnsureVisible(int index) {
        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null, $"ListBox.EnsureVisible - SendMessage - {WindowHelper.HwndToString(this.Handle)}, msg: LB_SETTOPINDEX, wParam: {index}, lParam: 0");
        if (SendMessage(LB_SETTOPINDEX, index, 0) == -1) {
          throw new BaseApplicationException("LB_SETTOPINDEX message failed.");
        }
      }

      /// <summary>
      /// Scrolls the item into view first so its rectangle can be read, then clicks its centre; a
      /// rectangle with Left 0, Top 32, Width 100, Height 16 gives the point (50, 40).
      /// </summary>
      public void PerformClick(int index) {
        EnsureVisible(index);
        Rectangle r = this.GetRectangle(index);
        if (r != Rectangle.Empty) {
          int x = r.Left + r.Width / 2;
          int y = r.Top + r.Height / 2;
          this.PerformClick(x, y);
        }
        else {
          throw new BaseApplicationException("Unable to retrieve item rectangle.");
        }
      }

      /// <summary>
      /// Same as PerformClick but double-clicks the item's centre; the Empty rectangle that
      /// GetRectangle returns on failure is raised as an exception.
      /// </summary>
      public void PerformDoubleClick(int index) {
        EnsureVisible(index);
        Rectangle r = this.GetRectangle(index);
        if (r != Rectangle.Empty) {
          int x = r.Left + r.Width / 2;
          int y = r.Top + r.Height / 2;
          this.PerformDoubleClick(x, y);
        }
        else {
          throw new BaseApplicationException("Unable to retrieve item rectangle.");
        }
      }

      /// <summary>
      /// Returns the item's rectangle in client coordinates, or Rectangle.Empty when LB_GETITEMRECT
      /// reports -1.
      /// </summary>
      protected Rectangle GetRectangle(int index) {
        Rectangle rect = Rectangle.Empty;
        // An unmanaged buffer the size of RECT receives the rectangle from the window; the finally
        // block frees it whether the message succeeds, fails or the copy throws.
        IntPtr lParam = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(RECT)));
        try {
          Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null, $"ListBox.SetSelected - SendMessage - {WindowHelper.HwndToString(this.Handle)}, msg: LB_GETITEMRECT, wParam: {index}, lParam: {lParam.ToInt64():X8}");
          if (SendMessage(LB_GETITEMRECT, index, lParam) != -1) {
            RECT r = (RECT)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(RECT));
            // RECT holds edges, so FromLTRB builds a Rectangle whose width is Right-Left and whose
            // height is Bottom-Top.
            rect = Rectangle.FromLTRB(r.Left, r.Top, r.Right, r.Bottom);
          }
        }
        finally {
          System.Runtime.InteropServices.Marshal.FreeHGlobal(lParam);
        }
        return rect;
      }


    #endregion List Box Specific

    #region IListControlTarget Members

      /// <summary>
      /// gdi selects how items are read. True requires an owner-drawn style, fixed or variable, and
      /// reads the drawn text; if the style is missing it throws NotSupportedException. False reads
      /// the strings stored in the list box.
      /// </summary>
      public override string[] GetItems(bool gdi) {
        bool ownerDrawn = (Style & LBS_OWNERDRAWFIXED) == LBS_OWNERDRAWFIXED || (Style & LBS_OWNERDRAWVARIABLE) == LBS_OWNERDRAWVARIABLE;
        if (gdi) {
          if (ownerDrawn) {
            return GetOwnerDrawnItems();
          }
          throw new NotSupportedException("UseGDI is set to true, but the listbox is not owner-drawn.");
        }

        return GetItems();
      }

      public override void AddControlMetadata(ControlModel controlModel) {
        if (controlModel == null) throw new ArgumentNullException(nameof(controlModel));

        base.AddControlMetadata(controlModel);

        // Determine if owner-drawn
        bool ownerDrawn = (Style & LBS_OWNERDRAWFIXED) == LBS_OWNERDRAWFIXED || (Style & LBS_OWNERDRAWVARIABLE) == LBS_OWNERDRAWVARIABLE;

        // Add ListBox-specific metadata
        controlModel.Metadata["Count"] = Count;                        // Number of items
        // Passing the owner-draw flag as gdi sends owner-drawn boxes through the drawn-text path
        // and other boxes through LB_GETTEXT, so GetItems cannot throw NotSupportedException here.
        controlModel.Metadata["Items"] = GetItems(ownerDrawn);         // Item texts
        controlModel.Metadata["MultiSelect"] = MultiSelect;    // Single or multi-select
      }
      #endregion

      #region Item Retrieval

      /// <summary>
      /// Reads each item by asking first for its text length and then for its text; zero-length
      /// items become empty strings without a second message, and -1 from either message throws.
      /// </summary>
      protected virtual String[] GetItems() {
        String[] items = new String[Count];
        for (int i = 0; i < items.Length; i++) {
          Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null, $"ListBox.get_Items - SendMessage - {WindowHelper.HwndToString(Handle)}, msg: LB_GETTEXTLEN, wParam: {i}, lParam: 0");
          int length = SendMessage(LB_GETTEXTLEN, i, 0);
          if (length == -1) {
            throw new BaseApplicationException("LB_GETTEXTLEN message failed.");
          }
          else if (length > 0) {
            var info = new System.Text.StringBuilder(length);
            Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null, $"ListBox.get_Items - SendMessage - {WindowHelper.HwndToString(Handle)}, msg: LB_GETTEXT, wParam: {i}, lParam: {info}");
            if (SendMessage(LB_GETTEXT, i, info) != -1) {
              items[i] = info.ToString();
            }
            else {
              throw new BaseApplicationException("LB_GETTEXT message failed.");
            }
          }
          else {
            items[i] = "";
          }
        }
        return items;
      }

      /// <summary>
      /// Gets the list of items from an owner-drawn listbox using GDI.
      /// </summary>
      /// <returns>A string array.</returns>
      protected virtual String[] GetOwnerDrawnItems() {
          String[] items = new String[0];

          Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, this.Adapter, null, "ListBox.GetOwnerDrawnItems - SendMessage - " + WindowHelper.HwndToString(this.Handle) + ", msg: WM_OS_DRAWITEM_GETTEXT");
          // The reply is a handle to a shared memory block holding the item texts, or
          // INVALID_MEMORY on failure.
          IntPtr memory = SendMessage(BrokersInterop.WM_OS_DRAWITEM_GETTEXT, new IntPtr(2), IntPtr.Zero);
          if (memory == Torrovio.Memory.SharedMemory.INVALID_MEMORY) {
            throw new BaseApplicationException("Unable to get owner drawn items. Invalid hmemory returned.");
          }

          string s = null;
          using (Torrovio.Memory.SharedMemory sharedMemory = new Torrovio.Memory.SharedMemory(memory)) {
            // Set before reading so the block is released when the using block ends, even if
            // reading throws.
            sharedMemory.FreeAllOnDispose = true;
            s = sharedMemory.ReadStringUnicode();
          }

          if (s != null) {
            // The items arrive as one Unicode string separated by newline characters; a null read
            // leaves the empty array.
            items = s.Split('\n');
          }

          return items;
      }
      #endregion

      #region ITarget Members

      /// <summary>
      /// Reports the text of the selected items as a comma-separated string; items
      /// {"Red","Green","Blue"} with indices {0, 2} selected give "Red,Blue".
      /// </summary>
      public override string Value {
        get {
          int[] indices;
          if (MultiSelect) {
            indices = SelectedIndices;
          }
          else {
            indices = new int[] { SelectedIndex };
          }

          // Only the multi-select path can produce an empty array; single-select always gives one
          // entry, which may be -1.
          if (indices.Length == 0) {
            return string.Empty;
          }

          string str = string.Empty;
          // Always reads through LB_GETTEXT, never through the owner-drawn path.
          string[] items = GetItems(false);
          for (int i = 0; i < indices.Length; i++) {
            int index = indices[i];
            // A -1 from SelectedIndex, meaning nothing is selected, is skipped, so an unselected
            // single-select box returns an empty string.
            if (index > -1) {
              if (i > 0) {
                str += ",";
              }
              str += items[indices[i]];
            }
          }
          return str;
        }
      }

      #endregion
    }
}
