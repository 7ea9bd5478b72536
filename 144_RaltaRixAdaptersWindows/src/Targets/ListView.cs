/*
 * Wraps a native list-view window seen from another process, turning its columns, items, selection
 * and view into managed objects and events. Columns and Items are cached and rebuilt lazily:
 * Attach and incoming change messages mark the cache dirty and stamp a new LastUpdate GUID, and
 * the next read calls Refresh, which fetches columns first and then items. It fetches them with
 * messages that pass SharedMemory buffers tied to Process.Pid, reading text back as Unicode or
 * ANSI to match the window's character set. Change messages also schedule one Updated event for
 * the next Idle, and mouse-up hit tests raise the item click events.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Torrovio.Interop;
using Torrovio.Memory;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix.Models.Application;
using RaltaRix.Interop.External.Windows;
using ControlStyles = Torrovio.Interop.BrokersInterop.ControlStyles;
using static Torrovio.Interop.BrokersInterop;
using static Torrovio.Interop.BrokersInterop.WindowMessages;

namespace RaltaRix.Adapters.Windows.Targets;

/// <summary>
/// Target adapter for a ListView control.
/// </summary>
[ToolboxBitmap(typeof(System.Windows.Forms.ListView))]
[Designer("RaltaRix.Adapters.Windows.Design.ListViewDesigner,RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
public class ListView : Control, IListViewTarget
{
    #region Members

    /// <summary>
    /// Starts true so the first read of Columns or Items builds the cache, even before Attach has
    /// run.
    /// </summary>
    private bool mIsDirty = true;
    /// <summary>
    /// Stays Guid.Empty until Attach or a change message; every column and item built by a refresh
    /// carries the value current at that moment.
    /// </summary>
    private Guid mLastUpdate = Guid.Empty;

    /// <summary>
    /// Indicates whether to raise the Updated event on idle will be raised when the idle
    /// event is sent to the adapter process.
    /// </summary>
    private bool mRaiseUpdatedOnIdle = false;

    /// <summary>
    /// An array of <see cref="ListViewColumn" /> objects representing the columns of the
    /// current listview contol.
    /// </summary>
    private ListViewColumn[] mColumns = null;

    /// <summary>
    /// An array of <see cref="ListViewItem" /> objects representing the items of the
    /// current listview control.
    /// </summary>
    protected ListViewItem[] mItems = null;

    // Define list control events
    /// <summary>
    /// ItemsActivated event.
    /// </summary>
    protected static readonly object ItemsActivatedEvent = new();

    /// <summary>
    /// ItemClicked event.
    /// </summary>
    protected static readonly object ItemClickedEvent = new();

    /// <summary>
    /// ItemDoubleClicked event.
    /// </summary>
    protected static readonly object ItemDoubleClickedEvent = new();

    /// <summary>
    /// ItemSelected event.
    /// </summary>
    protected static readonly object ItemSelectedEvent = new();

    /// <summary>
    /// Updated event.
    /// </summary>
    protected static readonly object UpdatedEvent = new();

    #endregion

    #region Properties

    /// <summary>
    /// Gets the unique ID associated with the current update recorded in
    /// the adapter.
    /// </summary>
    /// <remarks>
    /// <para>Although not exposed to code in the adapter, this property
    /// provides a means to check the currency of the <see cref="Value"/>,
    /// <see cref="Columns"/> and <see cref="Items"/> property values.</para>
    /// </remarks>
    protected internal Guid LastUpdate => mLastUpdate;

    #endregion

    #region IListViewTarget Members

    // *** Property(ies) ***

    /// <summary>
    /// Overrides <see cref="ITarget.Value" />.
    /// </summary>
    public override string Value
    {
        // Joins the texts of the selected items with commas in index order; for example selected
        // "A" and "B" give "A,B", and no selection gives an empty string.
        get
        {
            string value = "";
            var items = SelectedItems;

            for (int i = 0; i < items.Length; i++)
            {
                if (i > 0)
                    value += ",";

                value += items[i].Text;
            }

            return value;
        }
    }

    /// <summary>
    /// Returns an array of <see cref="IListViewTargetColumn" /> objects
    /// for the columns in the target listview control.
    /// </summary>
    /// <seealso cref="IListViewTarget.Columns"/>
    public IListViewTargetColumn[] Columns
    {
        // Refreshes only when dirty, so repeated reads between changes return the same cached
        // array.
        get
        {
            if (mIsDirty)
                Refresh();

            return mColumns;
        }
    }

    /// <summary>
    /// Returns an array of <see cref="IListViewTargetItem" /> objects
    /// for eachitem in the target listview control.
    /// </summary>
    /// <seealso cref="IListViewTarget.Items"/>
    public IListViewTargetItem[] Items
    {
        // Same lazy rule as Columns; index positions in this array match the native item indices.
        get
        {
            if (mIsDirty)
                Refresh();

            return mItems;
        }
    }

    /// <summary>
    /// Indicates whether this listview target supports multi-select.
    /// </summary>
    /// <seealso cref="IListViewTarget.MultiSelect"/>
    public bool MultiSelect => ((Style & (long)ListViewStyles.LVS_SINGLESEL) != (long)ListViewStyles.LVS_SINGLESEL);

    /// <summary>
    /// Returns an array of <see cref="IListViewTargetItem" /> objects
    /// for items currently selected in  the target listview control.
    /// </summary>
    /// <seealso cref="IListViewTarget.SelectedItems"/>
    public IListViewTargetItem[] SelectedItems
    {
        // Sizes the result from the native selected count, then walks the selection with
        // LVM_GETNEXTITEM, each call searching after the previous index, starting from -1 so the
        // search begins at the first item.
        get
        {
            Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
                string.Format("ListView.get_SelectedItems - SendMessage - {0}, msg: LVM_GETSELECTEDCOUNT, wParam: 0, lParam: 0",
                    WindowHelper.HwndToString(Handle)));

            int count = SendMessage((int)ListViewMessages.LVM_GETSELECTEDCOUNT, 0, 0);

            // The array is created as ListViewItem[] and returned through the interface type.
            IListViewTargetItem[]
                arr = new ListViewItem[count];

            int i = -1;
            for (int j = 0; j < arr.Length; j++)
            {
                Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
                    string.Format("ListView.get_SelectedItems - SendMessage - {0}, msg: LVM_GETNEXTITEM, wParam: {1}, lParam: LVNI_SELECTED",
                        WindowHelper.HwndToString(Handle), i));

                // For example with items 1 and 4 selected: -1 yields 1, then 1 yields 4; each
                // index maps to the cached item, so a dirty cache is refreshed here.
                i = SendMessage((int)ListViewMessages.LVM_GETNEXTITEM, i, (int)ListViewNextItemFlags.LVNI_SELECTED);
                if (i > -1)
                    arr[j] = Items[i];
            }

            return arr;
        }
    }

    /// <summary>
    /// Gets or sets the view of the target listview control.
    /// </summary>
    /// <seealso cref="IListViewTarget.View"/>
    public View View
    {
        get
        {
            Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
                string.Format("ListView.get_View - SendMessage - {0}, msg: LVM_GETVIEW, wParam: 0, lParam: {1:X8}",
                    WindowHelper.HwndToString(Handle), IntPtr.Zero.ToInt32()));

            // The native view code is cast straight to the View enum, so the two must share
            // numeric values.
            var result = User.SendMessage(Handle, (int)ListViewMessages.LVM_GETVIEW, 0, IntPtr.Zero);
            return (View)result;
        }
        set
        {
            Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
                string.Format("ListView.set_View - SendMessage - {0}, msg: LVM_SETVIEW, wParam: {1}, lParam: 0",
                    WindowHelper.HwndToString(Handle), (int)value));

            User.SendMessage(Handle, (int)ListViewMessages.LVM_SETVIEW, (int)value, 0);
        }
    }

    // *** Method(s) ***

    /// <summary>
    /// Activates the currently selected item(s) in the target listview.
    /// </summary>
    public virtual bool ActivateSelectedItems()
    {
        // Searches from -1 for the first selected item and activates only that index, even when
        // several are selected; returns false and sends nothing when none is selected.
        int iItem = SendMessage((int)ListViewMessages.LVM_GETNEXTITEM, -1, (int)ListViewNextItemFlags.LVNI_SELECTED);
        if (iItem > -1)
            SendMessage(WM_OS_LVACTIVATEITEM, iItem, 0);

        return (iItem > -1);
    }

    /// <summary>
    /// Returns a collection of the full text of the items in the
    /// target to the caller.
    /// </summary>
    /// <returns>Collection of text in the target.</returns>
    public ICollection GetFullTextList()
    {
        // Reading Items refreshes a dirty cache first, so the list reflects the window's current
        // contents.
        ArrayList list = new ArrayList();

        foreach (ListViewItem item in Items)
            list.Add(item.FullText);

        return list;
    }

    /// <summary>
    /// Returns a collection of the text of the items in the
    /// target to the caller.
    /// </summary>
    /// <returns>Collection of text in the target.</returns>
    public ICollection GetTextList()
    {
        ArrayList list = new ArrayList();

        foreach (ListViewItem item in Items)
            list.Add(item.Text);

        return list;
    }

    // *** Event(s) ***

    /// <summary>
    /// The item-clicked event defined by the <see cref="ListView" /> target.
    /// </summary>
    public event ListViewTargetEventHandler ItemClicked
    {
        // Each event uses its own static key object so the add, remove and FireEvent calls all
        // meet on the same handler list.
        add => this.AttachWindowAndAddEventHandler(ItemClickedEvent, value);
        remove => this.RemoveEventHandler(ItemClickedEvent, value);
    }

    /// <summary>
    /// The item-double-clicked event defined by the <see cref="ListView" /> target.
    /// </summary>
    public event ListViewTargetEventHandler ItemDoubleClicked
    {
        add => this.AttachWindowAndAddEventHandler(ItemDoubleClickedEvent, value);
        remove => this.RemoveEventHandler(ItemDoubleClickedEvent, value);
    }

    /// <summary>
    /// The items-activated event defined by the <see cref="ListView" /> target.
    /// </summary>
    public event EventHandler ItemsActivated
    {
        add => this.AttachWindowAndAddEventHandler(ItemsActivatedEvent, value);
        remove => this.RemoveEventHandler(ItemsActivatedEvent, value);
    }

    /// <summary>
    /// The item-selected event defined by the <see cref="ListView" /> target.
    /// </summary>
    public event ListViewTargetEventHandler ItemSelected
    {
        add => this.AttachWindowAndAddEventHandler(ItemSelectedEvent, value);
        remove => this.RemoveEventHandler(ItemSelectedEvent, value);
    }

    /// <summary>
    /// The updated event defined by the <see cref="ListView" /> target.
    /// </summary>
    public virtual event EventHandler Updated
    {
        add => this.AttachWindowAndAddEventHandler(UpdatedEvent, value);
        remove => this.RemoveEventHandler(UpdatedEvent, value);
    }

    #endregion

    #region ITarget Overrides

    /// <summary>
    /// Overrides <see cref="ITarget.AddControlMetadata" />.
    /// </summary>
    /// <param name="controlModel"></param>
    public override void AddControlMetadata(ControlModel controlModel)
    {
        // Rejects null before the base class writes its own metadata.
        if (controlModel == null) throw new ArgumentNullException(nameof(controlModel));

        base.AddControlMetadata(controlModel);

        // add all updated metadata
        var items = GetTextList().Cast<string>().ToArray();
        // Reading Columns after GetTextList means the refresh, if any, happened once for both.
        var columns = Columns.Select(c => c.Text).ToArray();

        // Count is taken from the same snapshot as Items, so the two always agree.
        controlModel.Metadata["Count"] = items.Length;
        controlModel.Metadata["Items"] = items;
        controlModel.Metadata["MultiSelect"] = MultiSelect;
        controlModel.Metadata["Columns"] = columns;
        controlModel.Metadata["View"] = View.ToString();
    }

    /// <summary>
    /// Overrides <see cref="ITarget.Attach" />.
    /// </summary>
    /// <param name="control"></param>
    public override void Attach(IControl control)
    {
        // After a new attachment the cached arrays are treated as stale and get a fresh GUID.
        base.Attach(control);

        lock (SyncRoot)
        {
            mIsDirty = true;
            mLastUpdate = Guid.NewGuid();
        }
    }

    /// <summary>
    /// Refreshed the columns and items in the target listview.
    /// </summary>
    protected virtual void Refresh()
    {
        // Columns go first because the item refresh sizes each item's sub-item array from the
        // column count; the lock keeps a message-driven dirty mark from interleaving with the
        // rebuild.
        lock (SyncRoot)
        {
            var columns = RefreshColumns();
            RefreshItems(columns);

            mIsDirty = false;
        }
    }

    /// <summary>
    /// Refreshed the columns in the target listview. The method uses the
    /// WM_OS_GETLVCOLUMNTEXT message to get the text of each column in
    /// the target listview.
    /// </summary>
    protected virtual ListViewColumn[] RefreshColumns()
    {
        // The buffer holds 261 characters, doubled into bytes for Unicode windows.
        bool isUnicode = (CreationCharacterSet == WindowCharacterSet.Unicode);
        ArrayList collection = new ArrayList();
        bool ret;
        int iColumn = 0;
        int len = 261;

        if (isUnicode)
            len *= 2;

        // One buffer serves every column and is cleared before each request so a shorter name does
        // not keep the tail of a longer one.
        using (var lvgcMem = new SharedMemory(len, Process.Pid))
        do
        {
            lvgcMem.Clear();
            // Asks for column number collection.Count, which equals iColumn; for three columns
            // requests 0, 1 and 2 succeed, request 3 returns zero and ends the loop.
            ret = (SendMessage(WM_OS_GETLVCOLUMNTEXT, collection.Count, lvgcMem.Handle) != 0);
            if (ret)
            {
                string colText = isUnicode ? lvgcMem.ReadStringUnicode() : lvgcMem.ReadStringAnsi();

                collection.Add(new ListViewColumn(this, iColumn, colText, mLastUpdate));
                iColumn++;
            }
        }
        while (ret == true);

        // Stores the result in mColumns as well as returning it.
        return mColumns = (ListViewColumn[])collection.ToArray(typeof(ListViewColumn));
    }

    /// <summary>
    /// Refreshed the items and sub-items in the target listview.  The method uses the
    /// LVM_GETITEMCOUNT and WM_OS_GETLVITEMTEXT messages to get the items and
    /// sub-items in the target listview.
    /// </summary>
    protected virtual ListViewItem[] RefreshItems(ListViewColumn[] columns)
    {
        bool isUnicode = (CreationCharacterSet == WindowCharacterSet.Unicode);

        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
            string.Format("ListView.RefreshItems - SendMessage - {0}, msg: LVM_GETITEMCOUNT, wParam: 0, lParam: {1:X8}",
                WindowHelper.HwndToString(Handle), IntPtr.Zero.ToInt32()));

        // The item count fixes the array size; items added after this call wait for the next
        // refresh.
        int itemCount = SendMessage((int)ListViewMessages.LVM_GETITEMCOUNT, 0, IntPtr.Zero);

        ListViewItem[] items = new ListViewItem[itemCount];
        int len = 261;
        if (isUnicode)
            len *= 2;

        using (SharedMemory textMem = new SharedMemory(len, Process.Pid))
        {
            // Both buffers are reused across every item and sub-item call and released when the
            // using blocks end.
            textMem.FreeAllOnDispose = true;

            using (SharedMemory lviMem = new SharedMemory(Marshal.SizeOf(typeof(LVITEMDATA)), Process.Pid))
            {
                lviMem.FreeAllOnDispose = true;

                for (int i = 0; i < items.Length; i++)
                {
                    string itemText;
                    // Has one slot per column; it stays all nulls when the item text read fails or
                    // there is at most one column.
                    string[] subItems = new string[columns.Length];

                    // Sub-items are fetched only when the main text was read and there are at
                    // least two columns; the loop starts at 0, so subItems[0] repeats the item's
                    // own text.
                    if (GetItemText(lviMem, textMem, i, 0, out itemText, isUnicode) && (columns.Length > 1))
                    {
                        //the item has subitems try to retrieve these too
                        for (int s = 0; s < columns.Length; s++)
                        {
                            GetItemText(lviMem, textMem, i, s, out subItems[s], isUnicode);
                        }
                    }

                    // A failed read leaves itemText empty, because GetItemText sets it to
                    // string.Empty before trying.
                    items[i] = new ListViewItem(this, i, itemText, subItems, mLastUpdate);
                }
            }
        }

        return mItems = items;
    }

    /// <summary>
    /// Overrides <see cref="ITarget.OnWindowsMessageReceived" />.
    /// </summary>
    /// <param name="args"></param>
    public override void OnWindowsMessageReceived(WindowsMessageEventArgs args)
    {
        // When processing is off, the cache and events are left alone, but the base class still
        // sees the message.
        if (ShouldProcessMessages)
        {
            switch (args.WindowsMessage.Msg)
            {
                // Any message that adds, removes, renames or reorders items or columns makes the
                // whole cache stale and schedules one Updated on idle.
                case (int)ListViewMessages.LVM_DELETEALLITEMS:
                case (int)ListViewMessages.LVM_DELETECOLUMN:
                case (int)ListViewMessages.LVM_DELETEITEM:
                case (int)ListViewMessages.LVM_INSERTCOLUMNA:
                case (int)ListViewMessages.LVM_INSERTCOLUMNW:
                case (int)ListViewMessages.LVM_INSERTITEMA:
                case (int)ListViewMessages.LVM_INSERTITEMW:
                case (int)ListViewMessages.LVM_SETITEMTEXTA:
                case (int)ListViewMessages.LVM_SETITEMTEXTW:
                case (int)ListViewMessages.LVM_SORTITEMS:
                case (int)ListViewMessages.LVM_SORTITEMSEX:
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE,
                            Adapter, null, string.Format("ListView - Received Message - {0}, message: {1}",
                            WindowHelper.HwndToString(args.WindowsMessage.Hwnd),
                            GetMessageString(args.WindowsMessage.Msg)));

                        lock (SyncRoot)
                        {
                            mLastUpdate = Guid.NewGuid();
                            mIsDirty = true;
                        }

                        RaiseUpdatedOnIdle();
                        break;
                    }
                case (int)ListViewMessages.LVM_SETITEMA:
                case (int)ListViewMessages.LVM_SETITEMW:
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE,
                            Adapter, null, string.Format("ListView - Received Message - {0}, message: {1}",
                            WindowHelper.HwndToString(args.WindowsMessage.Hwnd),
                            GetMessageString(args.WindowsMessage.Msg)));

                        // The lParam value itself is read as an integer; only when its lowest bit
                        // is set is the cache marked stale, while Updated is scheduled either way.
                        int mask = args.WindowsMessage.LParamIpcPtr.ToIntPtr().ToInt32();
                        if ((mask & 0x0001) == 0x0001)
                        {
                            lock (SyncRoot)
                            {
                                mLastUpdate = Guid.NewGuid();
                                mIsDirty = true;
                            }
                        }
                        RaiseUpdatedOnIdle();
                        break;
                    }
                case (int)RaltaRix.Interop.External.Windows.WindowMessages.WM_NOTIFY:
                    // The notification header tells which list-view notification arrived; only two
                    // codes are acted on.
                    NMHDR nmhdr = (NMHDR)args.WindowsMessage.LParam;
                    Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
                        string.Format("ListView - Received Notification Message - {0}, code: {1}",
                            WindowHelper.HwndToString(args.WindowsMessage.Hwnd),
                            GetMessageString(nmhdr.code)));

                    if (nmhdr.code == (int)ListViewEvents.LVN_ITEMACTIVATE)
                    {
                        // Activation is raised at once rather than on idle.
                        OnItemsActivated(EventArgs.Empty);
                    }
                    else if (nmhdr.code == (int)ListViewEvents.LVN_ENDLABELEDITA ||
                            nmhdr.code == (int)ListViewEvents.LVN_ENDLABELEDITW)
                    {
                        // An ended label edit marks the cache stale so the next read fetches the
                        // new text; no Updated is scheduled for it.
                        mLastUpdate = Guid.NewGuid();
                        mIsDirty = true;
                    }

                    break;
            }
        }

        base.OnWindowsMessageReceived(args);
    }

    /// <summary>
    /// This method raises the item-clicked/item-double-clicked event if necessary.
    /// </summary>
    protected override bool OnMouseUp(MouseEventArgs args)
    {
        int iItem = -1;

        // The hit-test point is the mouse position from the event, copied into shared memory so
        // the message can fill in the item index.
        LVHITTESTINFO htInfo = new LVHITTESTINFO();
        htInfo.pt = new POINT();
        htInfo.pt.x = args.X;
        htInfo.pt.y = args.Y;

        using (SharedMemory lviMem = new SharedMemory(htInfo, Process.Pid))
        {
            lviMem.FreeAllOnDispose = true;

            SendMessage(BrokersInterop.WM_OS_LVHITTEST, 0, lviMem.Handle);

            // Reads the structure back after the message, since the result is written into the
            // shared buffer.
            htInfo = (LVHITTESTINFO)lviMem.ReadStructure(typeof(LVHITTESTINFO));

            iItem = htInfo.iItem;
        }

        if (iItem > -1)
        {
            var items = Items;
            // Reading Items may rebuild the cache, so the index is checked against the fresh array
            // length before use.
            if (iItem < items.Length)
            {
                // Exactly two clicks raises the double-click event; any other count raises the
                // single-click event.
                if (args.Clicks == 2)
                    OnItemDoubleClicked(new ListViewTargetEventArgs(items[iItem]));
                else
                    OnItemClicked(new ListViewTargetEventArgs(items[iItem]));
            }
        }

        // The base handler always runs and its result is returned, whether or not an item was hit.
        return base.OnMouseUp(args);
    }

    /// <summary>
    /// Raises the <see cref="ListView.ItemClicked"/> event.
    /// </summary>
    /// <param name="args">The <see cref="ListViewTargetEventArgs"/> object generated in raising the event.</param>
    protected virtual void OnItemClicked(ListViewTargetEventArgs args)
        => FireEvent(ItemClickedEvent, args);

    /// <summary>
    /// Raises the <see cref="ListView.ItemDoubleClicked"/> event.
    /// </summary>
    /// <param name="args">The <see cref="ListViewTargetEventArgs"/> object generated in raising the event.</param>
    protected virtual void OnItemDoubleClicked(ListViewTargetEventArgs args)
        => FireEvent(ItemDoubleClickedEvent, args);

    /// <summary>
    /// Raises the <see cref="ListView.ItemsActivated"/> event.
    /// </summary>
    /// <param name="args">The <see cref="EventArgs"/> object generated in raising the event.</param>
    protected virtual void OnItemsActivated(EventArgs args) => FireEvent(ItemsActivatedEvent, args);


    /// <summary>
    /// Raises the <see cref="ListView.ItemSelected"/> event.
    /// </summary>
    /// <param name="args">The <see cref="ListViewTargetEventArgs"/> object generated in raising the event.</param>
    protected virtual void OnItemSelected(ListViewTargetEventArgs args)
        => FireEvent(ItemSelectedEvent, args);

    /// <summary>
    /// Maps a message or notification code to its name for trace output; the LVN codes are listed
    /// because WM_NOTIFY traces pass the notification code. Any other value returns null.
    /// </summary>
    private string GetMessageString(int msg)
    {
        string msgMatch = null;

        switch (msg)
        {

            case (int)ListViewMessages.LVM_DELETEALLITEMS:
                msgMatch = "LVM_DELETEALLITEMS";
                break;
            case (int)ListViewMessages.LVM_DELETECOLUMN:
                msgMatch = "LVM_DELETECOLUMN";
                break;
            case (int)ListViewMessages.LVM_DELETEITEM:
                msgMatch = "LVM_DELETEITEM";
                break;
            case (int)ListViewMessages.LVM_INSERTCOLUMNA:
                msgMatch = "LVM_INSERTCOLUMNA";
                break;
            case (int)ListViewMessages.LVM_INSERTITEMA:
                msgMatch = "LVM_INSERTITEMA";
                break;
            case (int)ListViewMessages.LVM_SETITEMA:
                msgMatch = "LVM_SETITEMA";
                break;
            case (int)ListViewEvents.LVN_ITEMACTIVATE:
                msgMatch = "LVN_ITEMACTIVATE";
                break;
            case (int)ListViewEvents.LVN_ENDLABELEDITA:
                msgMatch = "LVN_ENDLABELEDITA";
                break;
            case (int)ListViewEvents.LVN_ENDLABELEDITW:
                msgMatch = "LVN_ENDLABELEDITW";
                break;
            case (int)ListViewMessages.LVM_INSERTCOLUMNW:
                msgMatch = "LVM_INSERTCOLUMNW";
                break;
            case (int)ListViewMessages.LVM_INSERTITEMW:
                msgMatch = "LVM_INSERTITEMW";
                break;
            case (int)ListViewMessages.LVM_SETITEMTEXTA:
                msgMatch = "LVM_SETITEMTEXTA";
                break;
            case (int)ListViewMessages.LVM_SETITEMTEXTW:
                msgMatch = "LVM_SETITEMTEXTW";
                break;
            case (int)ListViewMessages.LVM_SORTITEMS:
                msgMatch = "LVM_SORTITEMS";
                break;
            case (int)ListViewMessages.LVM_SORTITEMSEX:
                msgMatch = "LVM_SORTITEMSEX";
                break;
            case (int)ListViewMessages.LVM_SETITEMW:
                msgMatch = "LVM_SETITEMW";
                break;
        }

        return msgMatch;
    }

    /// <summary>
    /// Reads the text of one item or sub-item into itemText and returns whether the message
    /// reported success.
    /// </summary>
    private bool GetItemText(SharedMemory itemMemory, SharedMemory textMemory, int iItem,
        int iSubItem, out string itemText, bool isUnicode)
    {
        itemText = string.Empty;

        // Both buffers are reused across calls, so they are cleared to drop the previous item's
        // data.
        itemMemory.Clear();
        textMemory.Clear();

        LVITEMDATA lviItem = new();
        lviItem.iItem = iItem;
        lviItem.iSubItem = iSubItem;

        // Only the item and sub-item indices are written; the text buffer goes as a separate
        // handle in lParam.
        itemMemory.WriteStructure(lviItem);

        // A non-zero reply means success; the text is then read in the window's character set.
        bool result = SendMessage(WM_OS_GETLVITEMTEXT, itemMemory.Handle, textMemory.Handle) != (IntPtr)0;

        if (result)
            itemText = isUnicode ? textMemory.ReadStringUnicode() : textMemory.ReadStringAnsi();

        return result;

    }

    /// <summary>
    /// Raises the <see cref="Updated"/> event.
    /// </summary>
    /// <param name="args">The <see cref="EventArgs"/> object generated in raising the event.</param>
    protected virtual void OnUpdated(EventArgs args) => FireEvent(UpdatedEvent, args);

    /// <summary>
    /// Invoked to raise the onIdle Updated event.
    /// </summary>
    protected virtual void RaiseUpdated(object sender, EventArgs args)
    {
        // Unsubscribes and clears the flag before firing, so a handler whose action causes new
        // changes can schedule another Updated.
        Process.Idle -= RaiseUpdated;
        mRaiseUpdatedOnIdle = false;

        OnUpdated(EventArgs.Empty);
    }

    /// <summary>
    /// Raises the Updated event when the process is idle.
    /// </summary>
    protected virtual void RaiseUpdatedOnIdle()
    {
        // Subscribes at most once per idle, so a burst of change messages yields a single Updated
        // event.
        if (!mRaiseUpdatedOnIdle)
        {
            Process.Idle += RaiseUpdated;
            mRaiseUpdatedOnIdle = true;
        }
    }

    #endregion

    #region Structures

    /// <summary>
    /// A structure representing the LVITEM structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LVITEMDATA
    {
        /// <summary>
        /// Sequential layout puts iItem first and iSubItem second; its marshaled size sets the size
        /// of the item buffer in RefreshItems.
        /// </summary>
        public int iItem;

        public int iSubItem;
    }

    #endregion
}
