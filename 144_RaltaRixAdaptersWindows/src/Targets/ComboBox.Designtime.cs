/*
 * Drives a native Win32 combobox through window messages: the count, selection and item text are
 * read with synchronous SendMessage calls, while setting the selection also posts a
 * selection-change notice to the parent window. Incoming WM_COMMAND notices raise the
 * selected-index event, and after certain processed messages an update is queued for idle time.
 * Item text comes from one of two paths. For owner-drawn comboboxes it can come as a
 * newline-joined Unicode string in shared memory returned by a broker message; otherwise each
 * item's text is fetched one message at a time. AddControlMetadata picks the path from the window
 * style and records the count and items on the control model.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using Torrovio.Exceptions;
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.RaltaRix.Models.Application;

namespace RaltaRix.Adapters.Windows.Targets;

[ToolboxBitmap(typeof(System.Windows.Forms.ComboBox))]
[Designer("RaltaRix.Adapters.Windows.Design.ComboBoxDesigner,RaltaRix.Adapters.Windows.Design",
    "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
public class ComboBox : ListControl, IComboBoxTarget
{
    /// <summary>
    /// Style bits tested against Style; either one set marks the combobox as owner-drawn, which
    /// decides whether GDI item reading is allowed.
    /// </summary>
    private const int CBS_OWNERDRAWFIXED  = 0x0010;
    private const int CBS_OWNERDRAWVARIABLE = 0x0020;

    public override int Count
    {
        get
        {
            Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter,
                message: string.Format("ComboBox.get_Count - SendMessage - {0}, msg: CB_GETCOUNT, wParam: 0, lParam: 0",
                                       WindowHelper.HwndToString(this.Handle)));
            // Each read asks the live control, so the value reflects the current window state
            // rather than a cached copy.
            return this.SendMessage((int)CBM.GETCOUNT, 0, 0);
        }
    }

    public override int SelectedIndex
    {
        get
        {
            Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter,
                message: string.Format("ComboBox.get_SelectedIndex - SendMessage - {0}, msg: CB_GETCURSEL, wParam: 0, lParam: 0",
                                       WindowHelper.HwndToString(this.Handle)));
            return this.SendMessage((int)CBM.GETCURSEL, 0, 0);
        }
        set
        {
            // The count is read once up front so the range check and the message see the same
            // bound.
            int count = this.Count;
            // Only 0 to count-1 is accepted; for example with 3 items, 2 selects the last one
            // while 3 or -1 falls through to the exception, so this setter cannot clear the
            // selection.
            if ((value > -1) && (value < count))
            {
                Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter,
                    message: string.Format("ComboBox.set_SelectedIndex - SendMessage - {0}, msg: CB_SETCURSEL, wParam: {1}, lParam: 0",
                                           WindowHelper.HwndToString(this.Handle), value));
                // Setting the selection by message does not notify the parent on its own, which is
                // why a CBN_SELCHANGE command is posted afterwards.
                this.SendMessage((int)CBM.SETCURSEL, value, 0);
                Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter,
                    message: string.Format("ComboBox.set_SelectedIndex - PostCommandMessage - {0}, command: CBN_SELCHANGE",
                                           WindowHelper.HwndToString(this.Handle)));
                // Also notify the parent that the selection has been changed:
                this.PostCommandMessage(this.ParentHandle, IpcSupport.CBN_SELCHANGE);
                return;
            }
            throw new ArgumentOutOfRangeException("index", (object)value, "Index is out of range.");
        }
    }

    /// <summary>
    ///   called when WindowsMessage is received
    /// </summary>
    /// <param name="args"> event args containing the message including the presumably InputElement </param>
    public override void OnWindowsMessageReceived(WindowsMessageEventArgs args)
    {
        // Filtering happens only while ShouldProcessMessages is true, but the base handler below
        // always runs.
        if (this.ShouldProcessMessages == true)
        {
            int wParam;
            int msg = args.WindowsMessage.Msg;
            if (msg == WM_COMMAND)
            {
                // For WM_COMMAND the notification code is in the high word of wParam, so it is
                // extracted before comparing with CBN_SELCHANGE.
                wParam = Conversion.HiWord(args.WindowsMessage.WParamIpcPtr.ToIntPtr().ToInt32());
                if (wParam == IpcSupport.CBN_SELCHANGE)
                {
                    Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter,
                        message: string.Format("ComboBox - Received Command Message - {0}, command: CBN_SELCHANGE",
                                               WindowHelper.HwndToString(args.WindowsMessage.Hwnd)));
                    // We won't start with OnSelectionChanged since there are many 
                    // overrides that do a lot more there:
                    this.OnSelectedIndexChanged(EventArgs.Empty);
                }
            }
        }
        base.OnWindowsMessageReceived(args);
    }

    /// <summary>
    ///   normal callback to catch these messages and assume value may have changed  after they are processed
    /// </summary>
    /// <param name="args"> the args containing the invocation info </param>
    public override void OnWindowsMessageProcessed(WindowsMessageEventArgs args)
    {
        if (this.IsAttached == true)
        {
            int msg = args.WindowsMessage.Msg;
            // After any of these listed messages has been handled by the control, the value may
            // have changed, so an update is raised on idle instead of at once.
            if ((msg == 0x143) || (msg == 0x144) || (msg == 0x145) || (msg == 0x14A) || (msg == 0x14B) ||
                (msg == 0x151))
            {
                this.RaiseUpdatedOnIdle();
            }
        }
        base.OnWindowsMessageProcessed(args);
    }

    public override string[] GetItems(bool gdi)
    {
        // Owner-drawn if either the fixed or the variable owner-draw bit is present in Style.
        bool ownerDrawn =
            (this.Style & ComboBox.CBS_OWNERDRAWFIXED) ==
            ComboBox.CBS_OWNERDRAWFIXED || // checks if combobox is owner drawn fixed type
            (this.Style & ComboBox.CBS_OWNERDRAWVARIABLE) ==
            ComboBox.CBS_OWNERDRAWVARIABLE; // checks if combobox is owner drawn variable type
        // GDI reading is valid only for owner-drawn controls; asking for it on any other combobox
        // throws instead of silently using the text messages.
        if (gdi == true)
        {
            if (ownerDrawn == true)
            {
                return this.GetOwnerDrawnItems();
            }
            throw new NotSupportedException("UseGDI is set to true, but the combobox is not owner-drawn.");
        }
        return this.GetItems();
    }

    public override void AddControlMetadata(ControlModel controlModel)
    {
        // Base metadata is added first, then Count and Items are set, so these two keys hold this
        // class's values.
        if (controlModel == null) throw new ArgumentNullException(nameof(controlModel));
        base.AddControlMetadata(controlModel);

        bool ownerDrawn =
            (this.Style & ComboBox.CBS_OWNERDRAWFIXED) ==
            ComboBox.CBS_OWNERDRAWFIXED || // checks if combobox is owner drawn fixed type
            (this.Style & ComboBox.CBS_OWNERDRAWVARIABLE) ==
            ComboBox.CBS_OWNERDRAWVARIABLE; // checks if combobox is owner drawn variable type

        controlModel.Metadata["Count"] = this.Count;
        // Owner-drawn comboboxes are read through shared memory and all others through per-item
        // text messages.
        controlModel.Metadata["Items"] = this.GetItems(ownerDrawn);
    }

    protected virtual string[] GetItems()
    {
        // The array is sized from a single Count read, and each slot is then filled by index.
        string[] items = new string[this.Count];
        for (int index = 0; index < items.Length; ++index)
        {
            Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter,
                message: string.Format("ComboBox.get_Items - SendMessage - {0}, msg: CB_GETLBTEXT, wParam: {1}, lParam: 0",
                                       WindowHelper.HwndToString(this.Handle), index));
            // The length is queried first so the buffer can be sized before the text is copied.
            int strLength = this.SendMessage((int)CBM.GETLBTEXTLEN, index, 0);
            // Items reporting a length of zero or less are stored as an empty string, and their
            // text is never requested.
            if (strLength > 0)
            {
                StringBuilder sb = new System.Text.StringBuilder(strLength);
                Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter,
                    message: string.Format("ComboBox.get_Items - SendMessage - {0}, msg: CB_GETLBTEXT, wParam: {1}, lParam: {2}",
                                           WindowHelper.HwndToString(this.Handle), index, sb));
                // The StringBuilder is passed as lParam and receives the item text for this index.
                this.SendMessage((int)CBM.GETLBTEXT, index, sb);
                items[index] = sb.ToString();
            }
            else
            {
                items[index] = "";
            }
        }
        return items;
    }

    protected virtual string[] GetOwnerDrawnItems()
    {
        string str;
        // The broker returns a handle to shared memory holding the item texts; an invalid handle
        // means nothing could be read and is reported as an exception.
        IntPtr hmemory = this.SendMessage(BrokersInterop.WM_OS_DRAWITEM_GETTEXT, new IntPtr(3), IntPtr.Zero);
        if (hmemory == SharedMemory.INVALID_MEMORY)
        {
            throw new BaseApplicationException("Unable to get owner drawn items. Invalid hmemory returned.");
        }
        using (SharedMemory memory = new SharedMemory(hmemory))
        {
            // The memory is released when the using block ends, so the string must be read inside
            // it.
            memory.FreeAllOnDispose = true;
            str = memory.ReadStringUnicode();
        }
        // Items are separated by newlines and empty entries are kept, so "a\n\nb" yields three
        // items: "a", "", "b".
        return str.Split(new[] { '\n' }, StringSplitOptions.None);
    }

    #region Properties

    public override string Value
    {
        get
        {
            int index = this.SelectedIndex;
            // A negative index means no selection, and the result is an empty string rather than
            // an exception.
            if (index < 0)
            {
                return string.Empty;
            }
            // Always reads text through messages, even for an owner-drawn control, and all items
            // are fetched just to return one; for index 2 this is the third item's text.
            return this.GetItems(false)[index];
        }
    }
    #endregion
}
