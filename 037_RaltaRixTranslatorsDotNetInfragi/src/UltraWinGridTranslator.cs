/*
 * Exposes an UltraGrid control living in the host process as a virtual tree grid. It reads row and
 * column counts, cell values and column headers, writes cell values, selects cells and rows, and
 * drives real mouse clicks on cells. It also turns the grid's own click, double-click and
 * selection events into the interface's cell events. The grid is never referenced as a
 * compile-time type: every access is a by-name property or method call, and every public call
 * first resolves the grid from the broker through VerifyUltraGrid. A band path string such as
 * "R/2//C/5" is walked by GetBand to pick the nested band whose rows and columns a call works on.
 * BuildReversePath produces the same format from a row, and the event handlers use it to report
 * where a cell sits. The handlers share tick timestamps that drop repeats within 100 ms.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using Torrovio.Remoting;
using Torrovio.Interop;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.Infragistics
{
    /// <summary>
    /// Translator for grid controls that implements IVirtualTreeGrid on top of
    /// InfragisticsTranslatorBase. Its instance state is only the debounce timestamps and the last
    /// selected cell and row. One instance therefore shares that state across every grid it
    /// subscribes to.
    /// </summary>
    public class UltraWinGridTranslator : InfragisticsTranslatorBase, IVirtualTreeGrid
    {
        #region constants

        /// <summary>
        /// String methods return this on any failure, mirroring the int methods' -1. A caller
        /// cannot tell it apart from a cell or header whose text really is "-1".
        /// </summary>
        private const string DEFAULT_RETURN = "-1";
        /// <summary>
        /// Shared trace format: {0} takes the calling method's name and {1} the item that could not
        /// be read.
        /// </summary>
        private const string LOG_MESSAGE = "UltraWinGridTranslator.{0}: Failed to get {1}";
        private const string ULTRA_GRID          = "UltraGrid";
        /// <summary>
        /// Pause in milliseconds between the two presses of a simulated double click in
        /// ClickCellInternal.
        /// </summary>
        private const int CLICK_DELAY = 40;
        private const string ULTRA_WINGRID = "Infragistics.Win.UltraWinGrid.UltraGrid";
        private const string GRID_CELL = "Infragistics.Win.UltraWinGrid.UltraGridCell";
        /// <summary>
        /// Separates band/row segments in a path, so "R/2//C/5" splits into "R/2" and "C/5".
        /// </summary>
        private const string PATH_SEPARATOR = "//";
        /// <summary>
        /// Separates the band key from the row number inside one path segment, as in "C/5".
        /// </summary>
        private const char BAND_ROW_SEPARATOR = '/';
        /// <summary>
        /// Compared against the integer value of the layout's SelectTypeCell and SelectTypeRow
        /// settings; only that one value disables the cell or row branch in
        /// OnUltraGridSelectionChanged.
        /// </summary>
        private const int SELECT_TYPE_NONE = 1;
        #endregion

        #region private member variables
        /// <summary>
        /// Tick count (100 ns units) of the last raised click event. Grid clicks and editor clicks
        /// both read and write it, so the two sources share one 100 ms suppression window.
        /// </summary>
        private long lastTimeClickSent;
        /// <summary>
        /// Tick count of the last raised double-click event, shared by the grid, cell and editor
        /// double-click handlers. One physical double click that triggers several of them is
        /// therefore reported once.
        /// </summary>
        private long lastTimeDblClickSent;
        #endregion

        #region constructor(s)
        public UltraWinGridTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        {
        }
        #endregion

        #region public api
        /// <summary>
        /// A null object is traced and rejected. A grid type is accepted only when IsSubclassOf
        /// matches the full type name ULTRA_WINGRID. Any other object returns false without a
        /// trace, and VirtualInterfaceTypeName and TargetTypeName both rely on this answer.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Info, "UltraWinGridTranslator.Supports: o is null");
                return false;
            }
            if (o.GetType().IsSubclassOf(ULTRA_WINGRID))
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Info, "UltraWinGridTranslator.Supports.IsGridControl: {0} in {1}", o.GetType(), o.GetType().Module.Name);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns an assembly-qualified "Type,Assembly" name for supported objects and an empty
        /// string otherwise.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Info, "UltraWinGridTranslator.VirtualInterfaceTypeName: RaltaRix.Virtual.Interfaces.IVirtualTreeGrid,RaltaRix.Virtual.Interfaces");
                return "RaltaRix.Virtual.Interfaces.IVirtualTreeGrid,RaltaRix.Virtual.Interfaces";
            }
            return string.Empty;
        }
        /// <summary>
        /// Same pattern as VirtualInterfaceTypeName, naming the target type that stands for the
        /// grid on the other side.
        /// </summary>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Info, "UltraWinGridTranslator.TargetTypeName: RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTreeGrid,RaltaRix.Adapters.Virtual");
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTreeGrid,RaltaRix.Adapters.Virtual";
            }
            return string.Empty;
        }

        /// <summary>
        /// The empty path means the grid's root rows, because GetBand returns the grid itself for
        /// an empty path.
        /// </summary>
        public virtual int GetRowCount(ref ObjectUri o)
        {
            return GetRowCount(ref o, string.Empty);
        }
        /// <summary>
        /// Counts the rows of the band the path selects. It returns -1 when the band, its Rows or
        /// their Count cannot be read, and it throws when the broker no longer knows the grid id.
        /// </summary>
        public virtual int GetRowCount(ref ObjectUri o, string path)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(GetRowCount));
            var rowCount = GetRowCountInternal(ultraGrid, path);
            return rowCount;
        }
        public virtual int GetColumnCount(ref ObjectUri o)
        {
            return GetColumnCount(ref o, string.Empty);
        }
        /// <summary>
        /// Column count of the band the path selects, or -1 on failure; see GetColumnsInternal for
        /// how the column collection is reached.
        /// </summary>
        public virtual int GetColumnCount(ref ObjectUri o, string path)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(GetColumnCount));
            var columnCount = GetColumnCountInternal(ultraGrid, path);
            return columnCount;
        }
        /// <summary>
        /// Reports the Index of the single selected row. It returns -1 when nothing is selected,
        /// when more than one row is selected, or when the Index cannot be read. The index is
        /// relative to the row's own band, so a path is needed to locate nested rows.
        /// </summary>
        public virtual int GetSelectedRow(ref ObjectUri o)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(GetSelectedRow));
            var selectedRowObj = GetSelectedRowInternal(ultraGrid);
            if (selectedRowObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetSelectedRow), "'selectedRowObj'");
                return -1;
            }
            if (!selectedRowObj.GetProperty("Index", out var selectedRow) || selectedRow == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetSelectedRow), "Index");
                return -1;
            }
            return (int)selectedRow;
        }

        /// <summary>
        /// Returns the band path of the single selected row. A root-level row gives an empty
        /// string, which GetBand maps back to the grid's root rows. "-1" means there was no single
        /// selected row.
        /// </summary>
        public string GetSelectedRowPath(ref ObjectUri o)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(GetSelectedRowPath));
            var selectedRowObj = GetSelectedRowInternal(ultraGrid);
            if (selectedRowObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetSelectedRowPath), "'selectedRowObj'");
                return DEFAULT_RETURN;
            }
            var path = BuildReversePath(selectedRowObj);
            ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Verbose, "UltraWinGridTranslator.GetSelectedRowPath: <{0}>", path);
            return path;
        }
        public virtual int GetSelectedColumn(ref ObjectUri o)
        {
            ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Info, "UltraWinGridTranslator.GetSelectedColumn is not implmented");
            return -1;
        }
        public virtual string GetSelectedColumnPath(ref ObjectUri o)
        {
            ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Info, "UltraWinGridTranslator.GetSelectedColumnPath is not implmented");
            return DEFAULT_RETURN;
        }

        public virtual string GetCellValue(ref ObjectUri o, int row, int column)
        {
            return GetCellValue(ref o, row, column, string.Empty);
        }
        /// <summary>
        /// Reads the cell's Value and returns its ToString(). A null value is treated like a failed
        /// lookup and returns "-1". A row or column index outside the band's range throws inside
        /// GetUltraGridCell.
        /// </summary>
        public virtual string GetCellValue(ref ObjectUri o, int row, int column, string path)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(GetCellValue));
            var cellObj = GetUltraGridCell(ultraGrid, path, row, column, out var rowObj);
            if (cellObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(GetCellValue), "Cell");
                return DEFAULT_RETURN;
            }
            if (!cellObj.GetProperty("Value", out var cellValue) || cellValue == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(GetCellValue), "'Value'");
                return DEFAULT_RETURN;
            }
            var value = cellValue.ToString();
            ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Verbose, "UltraWinGridTranslator.GetCellValue: {0}", value);
            return value;
        }
        public virtual string GetColumnHeader(ref ObjectUri o, int columnId)
        {
            return GetColumnHeader(ref o, columnId, string.Empty);
        }
        /// <summary>
        /// Caption of the header of column columnId in the band the path selects, or "-1" on
        /// failure.
        /// </summary>
        public virtual string GetColumnHeader(ref ObjectUri o, int columnId, string path)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(GetColumnHeader));
            var columnHeaderCaption = GetColumnHeaderInternal(ultraGrid, path, columnId);
            return columnHeaderCaption;
        }
        public virtual int GetColumnIndexByHeader(ref ObjectUri o, string header)
        {
            return GetColumnIndexByHeader(ref o, header, string.Empty);
        }
        /// <summary>
        /// Finds a column by a linear scan over header captions; see GetColumnByColumnNameInternal
        /// for the matching rule.
        /// </summary>
        public virtual int GetColumnIndexByHeader(ref ObjectUri o, string header, string path)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(GetColumnIndexByHeader));
            var columnIndex = GetColumnByColumnNameInternal(ultraGrid, path, header);
            return columnIndex;
        }

        public virtual void SetCellValue(ref ObjectUri o, int row, int column, string value)
        {
            SetCellValue(ref o, row, column, value, string.Empty);
        }
        /// <summary>
        /// The string is handed to SetProperty as is; no conversion to the column's data type
        /// happens here. A failed set is only traced, so callers get no error signal.
        /// </summary>
        public virtual void SetCellValue(ref ObjectUri o, int row, int column, string value, string path)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(SetCellValue));
            var cellObj = GetUltraGridCell(ultraGrid, path, row, column, out var rowObj);
            if (cellObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(SetCellValue), "Cell");
                return;
            }
            if (!cellObj.SetProperty(value, "Value"))
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.SetCellValue: Failed to set 'Value'");
            }
        }

        public virtual void ClickCell(ref ObjectUri o, int row, int column)
        {
            ClickCell(ref o, row, column, string.Empty);
        }
        /// <summary>
        /// Sends a real left click to the centre of the cell through ClickCellInternal, which moves
        /// the system cursor.
        /// </summary>
        public virtual void ClickCell(ref ObjectUri o, int row, int column, string path)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(ClickCell));
            ClickCellInternal(ultraGrid, TranslatorClick.Click, path, row, column);
        }

        public virtual void DoubleClickCell(ref ObjectUri o, int row, int column)
        {
            DoubleClickCell(ref o, row, column, string.Empty);
        }
        /// <summary>
        /// Sends two left clicks CLICK_DELAY ms apart at the cell's centre.
        /// </summary>
        public virtual void DoubleClickCell(ref ObjectUri o, int row, int column, string path)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(DoubleClickCell));
            ClickCellInternal(ultraGrid, TranslatorClick.DblClick, path, row, column);
        }

        public virtual void RightClickCell(ref ObjectUri o, int row, int column)
        {
            RightClickCell(ref o, row, column, string.Empty);
        }
        /// <summary>
        /// ClickCellInternal sends a left click before the right click, so the cell is clicked
        /// first and then right-clicked.
        /// </summary>
        public virtual void RightClickCell(ref ObjectUri o, int row, int column, string path)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(RightClickCell));
            ClickCellInternal(ultraGrid, TranslatorClick.RClick, path, row, column);
        }
        /// <summary>
        /// The grid lookup only ensures the id still resolves (it throws otherwise). The menu item
        /// itself is handled by ClickContextMenu with no reference to the grid.
        /// </summary>
        public virtual void PerformClick(ref ObjectUri o, string menuItem)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(PerformClick));
            ClickContextMenu(menuItem);
        }

        public virtual void SelectCell(ref ObjectUri o, int row, int column)
        {
            SelectCell(ref o, row, column, string.Empty);
        }
        /// <summary>
        /// The cell is scrolled into view before Selected is set, so that it is visible when
        /// selected.
        /// </summary>
        public virtual void SelectCell(ref ObjectUri o, int row, int column, string path)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(SelectCell));
            var cellObj = GetUltraGridCell(ultraGrid, path, row, column, out var rowObj);
            if (cellObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(SelectCell), "Cell");
                return;
            }
            ScrollCellToVisibleRegion(ultraGrid, rowObj, cellObj);
            if (!cellObj.SetProperty(true, "Selected"))
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.SelectCell: Failed to set 'Selected'");
            }
        }

        public virtual void SelectRow(ref ObjectUri o, int row, bool value)
        {
            SelectRow(ref o, row, value, string.Empty);
        }

        /// <summary>
        /// Unlike the cell methods, the row is fetched through Rows.GetItem(row) rather than by
        /// copying the collection. Setting Selected to the given value can therefore also deselect
        /// a row. A failing GetItem call is traced and the method returns.
        /// </summary>
        public virtual void SelectRow(ref ObjectUri o, int row, bool value, string path)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(SelectRow));
            var bandObj = GetBand(ultraGrid, path);
            if (bandObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.SelectRow: failed to get 'Band' for Path <{0}>", path);
                return;
            }
            if (!bandObj.GetProperty("Rows", out var rowsCollection) || rowsCollection == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(SelectRow), "'Rows'");
                return;
            }
            object[] args = [Convert.ToInt32(row)];
            if (!rowsCollection.InvokeMethod(args, "GetItem", out var rowObj) || rowObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(SelectRow), "'GetItem' value for 'Rows'");
                return;
            }
            if (!rowObj.SetProperty(value, "Selected"))
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.SelectRow: Failed to set 'Selected'");
            }
        }

        public virtual void EnsureVisible(ref ObjectUri o, int row, int column)
        {
            EnsureVisible(ref o, row, column, string.Empty);
        }
        /// <summary>
        /// Only scrolls; nothing is selected or clicked.
        /// </summary>
        public virtual void EnsureVisible(ref ObjectUri o, int row, int column, string path)
        {
            var ultraGrid = VerifyUltraGrid(o, nameof(EnsureVisible));
            var cellObj = GetUltraGridCell(ultraGrid, path, row, column, out var rowObj);
            if (cellObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(EnsureVisible), "Cell");
                        return;
            }
            ScrollCellToVisibleRegion(ultraGrid, rowObj, cellObj);
        }

        /// <summary>
        /// The add and remove accessors discard handlers. These events are raised instead through
        /// ThrowEvent with the same event name strings from the grid event handlers below.
        /// </summary>
        public virtual event VirtualGridCellEventDelegate GridCellClicked
        {
            add { }
            remove { }
        }

        public virtual event VirtualTreeGridCellEventDelegate TreeGridCellClicked
        {
            add { }
            remove { }
        }

        public virtual event VirtualGridCellEventDelegate GridCellDoubleClicked
        {
            add { }
            remove { }
        }

        public virtual event VirtualTreeGridCellEventDelegate TreeGridCellDoubleClicked
        {
            add { }
            remove { }
        }

        public virtual event VirtualGridCellEventDelegate GridCellSelected
        {
            add { }
            remove { }
        }

        public virtual event VirtualTreeGridCellEventDelegate TreeGridCellSelected
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Runs the base subscription first, then attaches handlers only for objects that pass
        /// IsSubclassOf against ULTRA_GRID. Control events are wired directly. DoubleClickCell and
        /// AfterSelectChange are wired by reflection because their handler types are the grid's own
        /// delegate types.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            if (o == null || o.GetType().IsSubclassOf(ULTRA_GRID) == false)
            {
                return;
            }
            // Both timestamps are set to now, so any click or double click in the first 100 ms
            // after subscribing is suppressed.
            lastTimeClickSent = DateTime.Now.Ticks;
            lastTimeDblClickSent = DateTime.Now.Ticks;

            if (o is Control control)
            {
                control.DoubleClick += new EventHandler(OnUltraGridDoubleClick);
                control.Click += new EventHandler(OnUltraGridClick);
                // ControlAdded and ControlRemoved let the translator hook click handlers onto
                // editor child controls the grid adds later. Children that already exist at
                // subscription time are not hooked.
                control.ControlAdded += new ControlEventHandler(OnUltraGridControlAdded);
                control.ControlRemoved += new ControlEventHandler(OnUltraGridControlRemoved);
            }
            AddDoubleClickCellHandler(o);
            AddAfterSelectChangeHandler(o);
        }

        /// <summary>
        /// Mirrors SubscribeToEvents. Removing with freshly created delegates works because
        /// delegate equality compares target and method, not instance identity.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            if (o == null || o.GetType().IsSubclassOf(ULTRA_GRID) == false)
            {
                return;
            }
            lastTimeClickSent = DateTime.Now.Ticks;
            lastTimeDblClickSent = DateTime.Now.Ticks;

            if (o is Control control)
            {
                control.DoubleClick -= new EventHandler(OnUltraGridDoubleClick);
                control.Click -= new EventHandler(OnUltraGridClick);
                control.ControlAdded -= new ControlEventHandler(OnUltraGridControlAdded);
                control.ControlRemoved -= new ControlEventHandler(OnUltraGridControlRemoved);
            }
            RemoveDoubleClickCellHandler(o);
            RemoveAfterSelectChangeHandler(o);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Looks up the DoubleClickCell event by name. It then binds OnUltraGridDoubleClickCell to
        /// that event's own handler type with Delegate.CreateDelegate, since the method cannot be
        /// added directly to a differently typed event. Without the event, double clicks are still
        /// caught through the plain DoubleClick handler.
        /// </summary>
        private void AddDoubleClickCellHandler(object ultraGrid)
        {
            var dblClickCellEvent = ultraGrid.GetType().GetEvent("DoubleClickCell");
            if (dblClickCellEvent == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(AddDoubleClickCellHandler), "'DoubleClickCell', event will not fire");
                return;
            }
            // The Action wrapper only supplies the target (this) and the MethodInfo. Parameter
            // contravariance lets the method's base-typed parameters bind to the grid's event
            // argument type.
            var localDelegate = new Action<object, EventArgs>(OnUltraGridDoubleClickCell);
            var dblClickCellDelegate = Delegate.CreateDelegate(dblClickCellEvent.EventHandlerType, localDelegate.Target, localDelegate.Method);
            if (dblClickCellDelegate == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(AddDoubleClickCellHandler), "converted event handler, event will not fire");
                return;
            }
            dblClickCellEvent.AddEventHandler(ultraGrid, dblClickCellDelegate);
        }

        /// <summary>
        /// Rebuilds a delegate with the same type, target and method as the one added.
        /// RemoveEventHandler can then match and detach it.
        /// </summary>
        private void RemoveDoubleClickCellHandler(object ultraGrid)
        {
            var dblClickCellEvent = ultraGrid.GetType().GetEvent("DoubleClickCell");
            if (dblClickCellEvent == null)
            {
                return;
            }
            var localDelegate = new Action<object, EventArgs>(OnUltraGridDoubleClickCell);
            var dblClickCellDelegate = Delegate.CreateDelegate(dblClickCellEvent.EventHandlerType, localDelegate.Target, localDelegate.Method);
            if (dblClickCellDelegate == null)
            {
                return;
            }
            dblClickCellEvent.RemoveEventHandler(ultraGrid, dblClickCellDelegate);
        }

        /// <summary>
        /// Same reflection binding as AddDoubleClickCellHandler, for the AfterSelectChange event
        /// and OnUltraGridSelectionChanged.
        /// </summary>
        private void AddAfterSelectChangeHandler(object ultraGrid)
        {
            var afterSelectChangeEvent = ultraGrid.GetType().GetEvent("AfterSelectChange");
            if (afterSelectChangeEvent == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(AddAfterSelectChangeHandler), "'AfterSelectChange', event will not fire");
                return;
            }
            var localDelegate = new Action<object, EventArgs>(OnUltraGridSelectionChanged);
            var afterSelectChangeDelegate = Delegate.CreateDelegate(afterSelectChangeEvent.EventHandlerType, localDelegate.Target, localDelegate.Method);
            if (afterSelectChangeDelegate == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(AddAfterSelectChangeHandler), "converted event handler, event will not fire");
                return;
            }
            afterSelectChangeEvent.AddEventHandler(ultraGrid, afterSelectChangeDelegate);
        }

        /// <summary>
        /// Mirror of AddAfterSelectChangeHandler; a missing event or delegate simply returns, since
        /// there is nothing to detach.
        /// </summary>
        private void RemoveAfterSelectChangeHandler(object ultraGrid)
        {
            var afterSelectChangeEvent = ultraGrid.GetType().GetEvent("AfterSelectChange");
            if (afterSelectChangeEvent == null)
            {
                return;
            }
            var localDelegate = new Action<object, EventArgs>(OnUltraGridSelectionChanged);
            var afterSelectChangeDelegate = Delegate.CreateDelegate(afterSelectChangeEvent.EventHandlerType, localDelegate.Target, localDelegate.Method);
            if (afterSelectChangeDelegate == null)
            {
                return;
            }
            afterSelectChangeEvent.RemoveEventHandler(ultraGrid, afterSelectChangeDelegate);
        }

        /// <summary>
        /// Tick count of the last raised selection event. It starts at 0, so the first selection
        /// change is never suppressed.
        /// </summary>
        private long mLastTimeSelectedSent;
        /// <summary>
        /// Last cell seen selected. It is reported again when a later selection change finds no
        /// selected cell, for example after deselection.
        /// </summary>
        private object? mMostRecentlySelectedCell;
        /// <summary>
        /// Last row whose Index was read successfully. It is the row-mode fallback when the
        /// selection is empty.
        /// </summary>
        private object? mMostRecentlySelectedRow;

        /// <summary>
        /// Turns a selection change into TreeGridCellSelected and GridCellSelected events. It
        /// prefers the first selected cell, then falls back to the first selected row. Exceptions
        /// are traced and swallowed so they never propagate back into the grid's event dispatch.
        /// </summary>
        private void OnUltraGridSelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // TimeSpan.TicksPerMillisecond * 100 is 1,000,000 ticks. With the last event at
                // tick 5,000,000 and now at 5,600,000 the difference is 600,000, so this call
                // returns early.
                if ((DateTime.Now.Ticks - mLastTimeSelectedSent) <= TimeSpan.TicksPerMillisecond * 100)
                {
                    return;
                }
                if (sender == null || sender.GetType().IsSubclassOf(ULTRA_GRID) == false)
                {
                    return;
                }
                // Selection modes live on DisplayLayout.Override; without them it is unknown
                // whether cells or rows are selectable, so nothing is raised.
                if (!GetUltraGridLayoutOverride(sender, out var layoutOverride))
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(OnUltraGridSelectionChanged), "'DisplayLayoutOverride'");
                    return;
                }
                if (!layoutOverride.GetProperty("SelectTypeCell", out var selectTypeCell) || selectTypeCell == null)
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(OnUltraGridSelectionChanged), "'SelectTypeCell'");
                    return;
                }
                if (!layoutOverride.GetProperty("SelectTypeRow", out var selectTypeRow) || selectTypeRow == null)
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(OnUltraGridSelectionChanged), "'SelectTypeRow'");
                    return;
                }
                // Defaults sent when nothing usable is found: row -1, column -1, path "-1".
                var row = -1;
                var column = -1;
                var path = DEFAULT_RETURN;
                var handled = false;
                // The cell branch runs only when cell selection is not SELECT_TYPE_NONE and the
                // Selected.Cells.All array was read. With an empty array it falls back to
                // mMostRecentlySelectedCell; with no remembered cell it only traces.
                if (((int)selectTypeCell != SELECT_TYPE_NONE) && GetUltraGridSelectedCells(sender, out var selectedCells))
                {
                    if (selectedCells.Length > 0)
                    {
                        GetUltraGridCellIndices(selectedCells[0], out row, out column);
                        GetUltraGridCellPath(selectedCells[0], ref path);
                        mMostRecentlySelectedCell = selectedCells[0];
                        handled = true;
                    }
                    else if (mMostRecentlySelectedCell != null)
                    {
                        GetUltraGridCellIndices(mMostRecentlySelectedCell, out row, out column);
                        GetUltraGridCellPath(mMostRecentlySelectedCell, ref path);
                        handled = true;
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Info, LOG_MESSAGE, nameof(OnUltraGridSelectionChanged), "a selected cell to provide row and column numbers");
                    }
                }
                // Rows are considered only when no cell was reported. The path is built before the
                // Index read, so a row whose Index fails still contributes its path but leaves row
                // at -1 and is not remembered.
                if (!handled && ((int)selectTypeRow != SELECT_TYPE_NONE) && GetUltraGridSelectedRows(sender, out var selectedRows))
                {
                    if (selectedRows.Length > 0)
                    {
                        path = BuildReversePath(selectedRows[0]);
                        if (selectedRows[0].GetProperty("Index", out var indexObj) && indexObj != null)
                        {
                            row = (int)indexObj;
                            mMostRecentlySelectedRow = selectedRows[0];
                        }
                        else
                        {
                            ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(OnUltraGridSelectionChanged), "index of selected row # 0");
                        }
                    }
                    else
                    {
                        if (mMostRecentlySelectedRow != null)
                        {
                            path = BuildReversePath(mMostRecentlySelectedRow);
                            if (mMostRecentlySelectedRow.GetProperty("Index", out var indexObj) && indexObj != null)
                            {
                                row = (int)indexObj;
                            }
                            else
                            {
                                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(OnUltraGridSelectionChanged), "index of most recently selected row");
                            }
                        }
                    }
                }
                // Both events are raised even when every lookup above failed, carrying the default
                // -1 values. The grid is identified to listeners by its broker id, not by the
                // object.
                var ultraGridKey = Broker.GetObjectId(sender);
                ThrowEvent(ultraGridKey, "TreeGridCellSelected", row, column, path);
                ThrowEvent(ultraGridKey, "GridCellSelected", row, column);
                // Stamped only after raising, so early returns and traced failures never restart
                // the 100 ms window.
                mLastTimeSelectedSent = DateTime.Now.Ticks;
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.RaltaRix, ex);
            }
        }
        /// <summary>
        /// Hooks click and double-click on each control the grid adds, typically in-place editors.
        /// Clicks landing on them still produce cell events.
        /// </summary>
        private void OnUltraGridControlAdded(object sender, ControlEventArgs e)
        {
            e.Control.Click += new EventHandler(OnUltraGridEditorClick);
            e.Control.DoubleClick += new EventHandler(OnUltraGridEditorDoubleClick);
        }

        /// <summary>
        /// Detaches the same handlers; delegate equality makes the new EventHandler instances match
        /// the ones added.
        /// </summary>
        private void OnUltraGridControlRemoved(object sender, ControlEventArgs e)
        {
            e.Control.Click -= new EventHandler(OnUltraGridEditorClick);
            e.Control.DoubleClick -= new EventHandler(OnUltraGridEditorDoubleClick);
        }

        /// <summary>
        /// Only left and right buttons on a grid object are reported. A click whose event data is
        /// not MouseEventArgs is traced and ignored. The cell is found by hit-testing the mouse
        /// position, and a miss still raises events with -1 values.
        /// </summary>
        private void OnUltraGridClick(object sender, EventArgs e)
        {
            try
            {
                // Shares lastTimeClickSent with OnUltraGridEditorClick, so an editor click and a
                // grid click within 100 ms produce a single event pair.
                if ((DateTime.Now.Ticks - lastTimeClickSent) <= TimeSpan.TicksPerMillisecond * 100)
                {
                    return;
                }
                if (e is not MouseEventArgs mouse)
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "UltraWinGridTranslator.OnUltraGridClick: event={0}", e?.ToString() ?? "<null>");
                    return;
                }
                if (((mouse.Button == System.Windows.Forms.MouseButtons.Left) ||
                    (mouse.Button == System.Windows.Forms.MouseButtons.Right)) &&
                    sender != null &&
                    sender.GetType().IsSubclassOf(ULTRA_GRID))
                {
                    var row = -1;
                    var column = -1;
                    // Mouse coordinates are client coordinates of the grid, which is what
                    // ElementFromPoint in GetUltraGridCellFromPoint is given.
                    var pt = new Point(mouse.X, mouse.Y);
                    var path = DEFAULT_RETURN;
                    if (GetUltraGridCellFromPoint(sender, pt, out var ultraGridCell) && ultraGridCell != null)
                    {
                        GetUltraGridCellIndices(ultraGridCell, out row, out column);
                        GetUltraGridCellPath(ultraGridCell, ref path);
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(OnUltraGridClick), "cell from point");
                    }
                    var ultraGridKey = Broker.GetObjectId(sender);
                    ThrowEvent(ultraGridKey, "TreeGridCellClicked", row, column, path);
                    ThrowEvent(ultraGridKey, "GridCellClicked", row, column);
                    lastTimeClickSent = DateTime.Now.Ticks;
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.RaltaRix, ex);
            }
        }

        /// <summary>
        /// Handles clicks on editor child controls. It climbs to the owning grid and converts the
        /// click position into grid coordinates before hit-testing the cell.
        /// </summary>
        private void OnUltraGridEditorClick(object sender, EventArgs e)
        {
            try
            {
                if ((DateTime.Now.Ticks - lastTimeClickSent) <= TimeSpan.TicksPerMillisecond * 100)
                {
                    return;
                }
                if (e is not MouseEventArgs mouse)
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "UltraWinGridTranslator.OnUltraGridEditorClick: event={0}", e?.ToString() ?? "<null>");
                    return;
                }
                // Only left and right buttons count; other buttons return before any lookup.
                if (((mouse.Button != System.Windows.Forms.MouseButtons.Left) && (mouse.Button != System.Windows.Forms.MouseButtons.Right)))
                {
                    return;
                }
                object? ultraGrid = null;
                var left = 0;
                var top = 0;
                // The sender can also be the grid itself, in which case no offset is needed.
                if (sender != null && sender.GetType().IsSubclassOf(ULTRA_GRID))
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Verbose, "UltraWinGridTranslator.OnUltraGridEditorClick: Event source is an UltraGrid");
                    ultraGrid = sender;
                }
                else if (sender is Control)
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Verbose, "UltraWinGridTranslator.OnUltraGridEditorClick: Event source is an {0}", sender);
                    // Each step adds the current control's Left and Top, its offset within its
                    // parent, then moves to the parent. For an editor at (10,20) inside a panel at
                    // (5,5) inside the grid, left=15 and top=25. A click at (3,4) then maps to
                    // grid point (18,29).
                    do
                    {
                        left += ((Control)sender).Left;
                        top += ((Control)sender).Top;
                        sender = ((Control)sender).Parent;
                        ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Verbose, "UltraWinGridTranslator.OnUltraGridEditorClick: Event source parent is an {0}", sender);
                    }
                    while (sender != null && sender.GetType().IsSubclassOf(ULTRA_GRID) == false);
                    // The walk ends either at a grid or at a null parent; only the first case
                    // yields a grid to report on.
                    if (sender != null && sender.GetType().IsSubclassOf(ULTRA_GRID))
                    {
                        ultraGrid = sender;
                    }
                }
                if (ultraGrid != null)
                {
                    var row = -1;
                    var column = -1;
                    var pt = new Point(mouse.X + left, mouse.Y + top);
                    var path = DEFAULT_RETURN;

                    if (GetUltraGridCellFromPoint(ultraGrid, pt, out var ultraGridCell) && ultraGridCell != null)
                    {
                        GetUltraGridCellIndices(ultraGridCell, out row, out column);
                        GetUltraGridCellPath(ultraGridCell, ref path);
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(OnUltraGridEditorClick), "cell from point");
                    }
                    var ultraGridKey = Broker.GetObjectId(ultraGrid);
                    ThrowEvent(ultraGridKey, "TreeGridCellClicked", row, column, path);
                    ThrowEvent(ultraGridKey, "GridCellClicked", row, column);
                    lastTimeClickSent = DateTime.Now.Ticks;
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.OnUltraGridEditorClick: Failed to get the UltraGrid from the event source");
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.RaltaRix, ex);
            }
        }

        /// <summary>
        /// Double clicks on the grid surface are reported for the grid's ActiveCell rather than by
        /// hit-testing the position. If there is no active cell, the events still fire with -1
        /// values.
        /// </summary>
        private void OnUltraGridDoubleClick(object sender, EventArgs e)
        {
            try
            {
                if ((DateTime.Now.Ticks - lastTimeDblClickSent) <= TimeSpan.TicksPerMillisecond * 100)
                {
                    return;
                }
                if (e is not MouseEventArgs mouse)
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "UltraWinGridTranslator.OnUltraGridDoubleClick: event={0}", e?.ToString() ?? "<null>");
                    return;
                }
                if (((mouse.Button == System.Windows.Forms.MouseButtons.Left) ||
                    (mouse.Button == System.Windows.Forms.MouseButtons.Right)) &&
                    sender != null &&
                    sender.GetType().IsSubclassOf(ULTRA_GRID))
                {
                    var row = -1;
                    var column = -1;
                    var path = DEFAULT_RETURN;
                    if (sender.GetProperty("ActiveCell", out var ultraGridCell) && ultraGridCell != null)
                    {
                        GetUltraGridCellIndices(ultraGridCell, out row, out column);
                        GetUltraGridCellPath(ultraGridCell, ref path);
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(OnUltraGridDoubleClick), "ActiveCell");
                    }
                    var ultraGridKey = Broker.GetObjectId(sender);
                    ThrowEvent(ultraGridKey, "TreeGridCellDoubleClicked", row, column, path);
                    ThrowEvent(ultraGridKey, "GridCellDoubleClicked", row, column);
                    lastTimeDblClickSent = DateTime.Now.Ticks;
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.RaltaRix, ex);
            }
        }
        /// <summary>
        /// Handler for the grid's DoubleClickCell event, bound by reflection. The second argument
        /// is the grid's own event argument object, so its Cell property is read by name.
        /// </summary>
        private void OnUltraGridDoubleClickCell(object sender, object e)
        {
            try
            {
                if ((DateTime.Now.Ticks - lastTimeDblClickSent) <= TimeSpan.TicksPerMillisecond * 100)
                {
                    return;
                }
                if (sender != null && sender.GetType().IsSubclassOf(ULTRA_GRID))
                {
                    // Unlike the other handlers, a missing cell returns without raising anything
                    // and without updating the double-click timestamp.
                    if (!GetUltraGridEventCell(e, out var ultraGridCell))
                    {
                        ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(OnUltraGridDoubleClickCell), "cell from UltraGrid event");
                        return;
                    }
                    var row = -1;
                    var column = -1;
                    var path = DEFAULT_RETURN;
                    // Each index that cannot be read is left at -1 by GetUltraGridCellIndices. The
                    // path keeps "-1" if the cell's Row cannot be read.
                    GetUltraGridCellIndices(ultraGridCell, out row, out column);
                    GetUltraGridCellPath(ultraGridCell, ref path);
                    var ultraGridKey = Broker.GetObjectId(sender);
                    ThrowEvent(ultraGridKey, "TreeGridCellDoubleClicked", row, column, path);
                    ThrowEvent(ultraGridKey, "GridCellDoubleClicked", row, column);
                    lastTimeDblClickSent = DateTime.Now.Ticks;
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.RaltaRix, ex);
            }
        }
        /// <summary>
        /// Only the editor's direct parent is checked. An editor nested deeper than one level below
        /// the grid is traced as an error and not reported.
        /// </summary>
        private void OnUltraGridEditorDoubleClick(object sender, EventArgs e)
        {
            try
            {
                if ((DateTime.Now.Ticks - lastTimeDblClickSent) <= TimeSpan.TicksPerMillisecond * 100)
                {
                    return;
                }
                if (sender is not Control control)
                {
                    return;
                }
                if (control.Parent != null && control.Parent.GetType().IsSubclassOf(ULTRA_GRID))
                {
                    var row = -1;
                    var column = -1;
                    var path = DEFAULT_RETURN;
                    // Like the grid double-click, the cell comes from the grid's ActiveCell rather
                    // than from the mouse position.
                    if (control.Parent.GetProperty("ActiveCell", out var ultraGridCell) && ultraGridCell != null)
                    {
                        GetUltraGridCellIndices(ultraGridCell, out row, out column);
                        GetUltraGridCellPath(ultraGridCell, ref path);
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(OnUltraGridEditorDoubleClick), "ActiveCell");
                    }
                    var ultraGridKey = Broker.GetObjectId(control.Parent);
                    ThrowEvent(ultraGridKey, "TreeGridCellDoubleClicked", row, column, path);
                    ThrowEvent(ultraGridKey, "GridCellDoubleClicked", row, column);
                    lastTimeDblClickSent = DateTime.Now.Ticks;
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "UltraWinGridTranslator.OnUltraGridEditorDoubleClick: event source={0} but parent={1}", control, control.Parent != null? control.Parent.ToString() : "<null>");
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.RaltaRix, ex);
            }
        }

        /// <summary>
        /// Resolves the broker id to the live object. It throws ArgumentNullException when the id
        /// no longer maps to anything, which is how every public method fails on a stale grid. The
        /// object's type is not checked here.
        /// </summary>
        private object VerifyUltraGrid(ObjectUri o, string methodName)
        {
            var ultraGrid = Broker.GetObjectFromId(o.Id);
            if (ultraGrid == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, methodName, ULTRA_GRID);
                throw new ArgumentNullException(nameof(o));
            }
            return ultraGrid;
        }

        /// <summary>
        /// Goes from path to band, then Rows, then the row at index row, then Cells.All, then the
        /// cell at index column. It also hands back the row so callers can scroll it into view.
        /// Missing properties return null.
        /// </summary>
        private object? GetUltraGridCell(object ultraGrid, string path, int row, int column, out object? rowObj)
        {
            rowObj = null;
            var bandObj = GetBand(ultraGrid, path);
            if (bandObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.GetUltraGridCell: failed to get 'Band' for Path <{0}>", path);
                return null;
            }
            if (!bandObj.GetProperty("Rows", out var rowsCollection) || rowsCollection == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(GetUltraGridCell), "'Rows'");
                return null;
            }
            if (rowsCollection is not ICollection collection)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "UltraWinGridTranslator.GetUltraGridCell: Rows Collection is null");
                return null;
            }
            // The rows collection is copied into an array so it can be indexed by position.
            var rowContainers = new object[collection.Count];
            collection.CopyTo(rowContainers, 0);
            // A negative row or one at or past Count throws IndexOutOfRangeException here, which
            // the public callers do not catch.
            rowObj = rowContainers[row];
            if (rowObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "UltraWinGridTranslator.GetUltraGridCell: Row is null");
                return null;
            }
            if (!rowObj.GetProperty("Cells", out var cellsCollection) || cellsCollection == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(GetUltraGridCell), "'Cells'");
                return null;
            }
            if (!cellsCollection.GetProperty("All", out var cells) || cells == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(GetUltraGridCell), "'All'");
                return null;
            }
            // Cells.All must be an object array. The column is used as a position in it, so an
            // out-of-range column throws like an out-of-range row.
            if (cells is not object[] cellArray)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "UltraWinGridTranslator.GetUltraGridCell: Cells array is null");
                return null;
            }
            return cellArray[column];
        }
        /// <summary>
        /// Finds the already loaded assembly with the same full name as the one defining the grid
        /// object's runtime type. It then looks up the cell type by its full name there, and
        /// returns null when either lookup fails.
        /// </summary>
        private static Type? GetUltraGridCellType(Type ultraGridType)
        {
            var moduleName = ultraGridType.Assembly.FullName;
            // Comparing full names matches on name, version, culture and public key together.
            var ultraGridModule = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(i => i.GetName().FullName.Equals(moduleName));
            if (ultraGridModule == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "InfragisticsHelper.GetUltraGridCellType: Failed to get Module " + moduleName + " from the current domain.");
                return null;
            }
            var cellType = ultraGridModule.GetType(GRID_CELL);
            if (cellType == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, $"InfragisticsHelper.GetUltraGridCellType: Failed to find Type {GRID_CELL} in Module {moduleName}.");
            }
            return cellType;
        }
        /// <param name="ultraGrid">object representing an UltraGrid control</param>
        /// <param name="overrideObj">Override object of the grid's DisplayLayout</param>
        /// <returns>bool indicating method returns success</returns>
        private bool GetUltraGridLayoutOverride(object ultraGrid, out object overrideObj)
        {
            // DisplayLayout.Override holds the grid-wide selection settings. Both failure paths
            // return false, and overrideObj is null when DisplayLayout is missing.
            if (!ultraGrid.GetProperty<object>("DisplayLayout", out var displayObj) || displayObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridLayoutOverride), "'DisplayLayout'");
                overrideObj = null;
                return false;
            }
            if (!displayObj.GetProperty("Override", out overrideObj) || overrideObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridLayoutOverride), "'Override'");
                return false;
            }
            return true;
        }

        /// <param name="ultraGrid">object representing an UltraGrid control</param>
        /// <param name="selectedCells">object[] of UltraGridCell objects</param>
        /// <returns>bool indicating method returns success</returns>
        private bool GetUltraGridSelectedCells(object ultraGrid, out object[] selectedCells)
        {
            // Reads Selected.Cells.All and casts it to object[]. Any missing level returns false
            // with a null array, and an empty selection succeeds with a zero-length array.
            if (!ultraGrid.GetProperty<object>("Selected", out var selectedObj) || selectedObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridSelectedCells), "'Selected'");
                selectedCells = null;
                return false;
            }
            if (!selectedObj.GetProperty<object>("Cells", out var cellsObj) || cellsObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridSelectedCells), "'Cells'");
                selectedCells = null;
                return false;
            }
            if (!cellsObj.GetProperty<object>("All", out var allObj) || allObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridSelectedCells), "'All'");
                selectedCells = null;
                return false;
            }
            selectedCells = (object[])allObj;
            return true;
        }

        /// <summary>
        /// Reads the cell's Column.Index. It returns false with -1 when either property is missing.
        /// </summary>
        private bool GetUltraGridCellColumnIndex(object ultraGridCell, out int colIndex)
        {
            if (!ultraGridCell.GetProperty("Column", out var column) || column == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridCellColumnIndex), "'Column'");
                colIndex = -1;
                return false;
            }
            if (!column.GetProperty("Index", out var indexObj) || indexObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridCellColumnIndex), "'Index'");
                colIndex = -1;
                return false;
            }
            colIndex = (int)indexObj;
            return true;
        }

        /// <summary>
        /// Reads the cell's Row.Index, which is relative to the row's own band, not a position
        /// across all bands.
        /// </summary>
        private bool GetUltraGridCellRowIndex(object ultraGridCell, out int rowIndex)
        {
            if (!ultraGridCell.GetProperty("Row", out var row) || row == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridCellRowIndex), "'Row'");
                rowIndex = -1;
                return false;
            }
            if (!row.GetProperty("Index", out var indexObj) || indexObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridCellRowIndex), "'Index'");
                rowIndex = -1;
                return false;
            }
            rowIndex = (int)indexObj;
            return true;
        }
        /// <summary>
        /// Fills both indices independently, so a cell can report a valid row with column -1 or the
        /// reverse. Failures are traced and not returned.
        /// </summary>
        private void GetUltraGridCellIndices(object ultraGridCell, out int row, out int col)
        {
            if (!GetUltraGridCellRowIndex(ultraGridCell, out row))
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridCellIndices), "row index for cell");
            }
            if (!GetUltraGridCellColumnIndex(ultraGridCell, out col))
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridCellIndices), "column index for cell");
            }
        }

        /// <param name="ultraGrid">object representing an UltraGrid control</param>
        /// <param name="selectedRows">object[] of UltraGridRow objects</param>
        /// <returns>bool indicating method returns success</returns>
        private bool GetUltraGridSelectedRows(object ultraGrid, out object[] selectedRows)
        {
            // Same chain as GetUltraGridSelectedCells, through Selected.Rows.All.
            if (!ultraGrid.GetProperty("Selected", out var selected) || selected == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridSelectedRows), "'Selected'");
                selectedRows = null;
                return false;
            }
            if (!selected.GetProperty("Rows", out var rowsObj) || rowsObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridSelectedRows), "'Rows'");
                selectedRows = null;
                return false;
            }
            if (!rowsObj.GetProperty("All", out var allObj) || allObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridSelectedRows), "'All'");
                selectedRows = null;
                return false;
            }
            selectedRows = (object[])allObj;
            return true;
        }

        /// <summary>
        /// cell() of an UltraGridEventArg object
        /// </summary>
        /// <param name="ultraGridEvent">UltraGridEventArg object</param>
        /// <param name="eventCell">out var UltraGridCell object</param>
        /// <returns>bool indicating method returns success</returns>
        private bool GetUltraGridEventCell(object ultraGridEvent, out object eventCell)
        {
            // On success eventCell is the Cell property of the grid's event arguments. On failure
            // the method returns false.
            if (!ultraGridEvent.GetProperty("Cell", out eventCell) || eventCell == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridEventCell), "'Cell'");
                return false;
            }
            return true;
        }
        /// <summary>
        /// The grid's root UI element, found at DisplayLayout.UIElement, is the starting point for
        /// hit-testing in GetUltraGridCellFromPoint.
        /// </summary>
        private bool GetUltraGridUiElement(object ultraGrid, out object gridUiElementObj)
        {
            if (!ultraGrid.GetProperty<object>("DisplayLayout", out var displayObj) || displayObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridUiElement), "'DisplayLayout'");
                gridUiElementObj = null;
                return false;
            }
            if (!displayObj.GetProperty<object>("UIElement", out gridUiElementObj) || gridUiElementObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridUiElement), "'UIElement'");
                return false;
            }
            return true;
        }

        /// <returns>bool indicating method returns success</returns>
        private bool GetUltraGridCellFromPoint(object ultraGrid, Point pt, out object ultraGridCell)
        {
            // Hit-tests the point with ElementFromPoint on the root UI element. It then asks that
            // element, through GetContext with the cell type, for the cell it belongs to. Points
            // over headers or empty space fail at one of these steps and return false.
            if (!GetUltraGridUiElement(ultraGrid, out var gridUiObj) || gridUiObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridCellFromPoint), "DisplayLayout.UIElement");
                ultraGridCell = null;
                return false;
            }
            // The overload taking a Point is chosen explicitly by passing its parameter type.
            if (!gridUiObj.InvokeOverloadedMethod([pt], "ElementFromPoint", [typeof(Point)], out var uiElementObj) || uiElementObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.GetUltraGridCellFromPoint: 'ElementFromPoint' failed");
                ultraGridCell = null;
                return false;
            }
            // GetContext needs the grid's own cell Type object, which is only reachable through
            // the loaded assembly.
            var ultraGridCellType = GetUltraGridCellType(ultraGrid.GetType());
            if (ultraGridCellType == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.GetUltraGridCellFromPoint: 'GetUltraGridCellType' failed");
                ultraGridCell = null;
                return false;
            }
            if (!uiElementObj.InvokeOverloadedMethod([ultraGridCellType], "GetContext", [typeof(Type)], out ultraGridCell) || ultraGridCell == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.GetUltraGridCellFromPoint: 'GetContext' failed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces path with the reversed path of the cell's row. If Row cannot be read, the
        /// caller's existing value, "-1" in every caller here, is left unchanged.
        /// </summary>
        private void GetUltraGridCellPath(object ultraGridCell, ref string path)
        {
            if (ultraGridCell.GetProperty("Row", out var row) && row != null)
            {
                path = BuildReversePath(row);
            }
            else
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetUltraGridCellPath), "'Row'");
            }
        }

        /// <summary>
        /// Returns the only selected row. Both an empty selection and a multiple selection give
        /// null, so callers treat both as no selection.
        /// </summary>
        private object? GetSelectedRowInternal(object ultraGrid)
        {
            if (!GetUltraGridSelectedRows(ultraGrid, out var selectedRows) || selectedRows == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetSelectedRowInternal), "'GetUltraGridSelectedRows'");
                return null;
            }
            if (selectedRows.Length == 0)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Info, "UltraWinGridTranslator.GetSelectedRowInternal: There is no selected row");
                return null;
            }
            if (selectedRows.Length != 1)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.GetSelectedRowInternal: Multiple selected rows are not supported");
                return null;
            }
            return selectedRows[0];
        }

        /// <summary>
        /// Returns a band's Columns collection. For the empty path, GetBand yields the grid, so
        /// Rows.Band.Columns is read. For a non-empty path the child band object is used directly
        /// as band.Band.Columns. Null means some step failed.
        /// </summary>
        private object? GetColumnsInternal(object ultraGrid, string path)
        {
            var bandObj = GetBand(ultraGrid, path);
            if (bandObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.GetColumnsInternal: failed to get 'Band' for Path <{0}>", path);
                return null;
            }
            // Only the root case needs the extra Rows step to reach a band; bandObj is reused to
            // hold the rows collection.
            if (string.IsNullOrEmpty(path))
            {
                if (!bandObj.GetProperty("Rows", out bandObj) || bandObj == null)
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetColumnsInternal), "'Rows'");
                    return null;
                }
            }
            if (!bandObj.GetProperty("Band", out var columns) || columns == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetColumnsInternal), "Band for Columns");
                return null;
            }
            if (!columns.GetProperty("Columns", out var result) || result == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetColumnsInternal), "'Columns'");
            }
            return result;
        }

        /// <summary>
        /// Column count as an int, or -1 when the Columns collection or its Count cannot be read.
        /// </summary>
        private int GetColumnCountInternal(object ultraGrid, string path)
        {
            var columnsObj = GetColumnsInternal(ultraGrid, path);
            if (columnsObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetColumnCountInternal), "'columnsObj'");
                return -1;
            }
            if (!columnsObj.GetProperty("Count", out var columnCount) || columnCount == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetColumnCountInternal), "'Count'");
                return -1;
            }
            var retVal = (int)columnCount;
            ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Verbose, "UltraWinGridTranslator.GetColumnCountInternal: {0}", retVal);
            return retVal;
        }

        /// <summary>
        /// Reads Rows.Count of the selected band. For the empty path this is the grid's root row
        /// count; nested rows are counted only when a path is given.
        /// </summary>
        private int GetRowCountInternal(object ultraGrid, string path)
        {
            var bandObj = GetBand(ultraGrid, path);
            if (bandObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.GetRowCountInternal: failed to get 'Band' for Path <{0}>", path);
                return -1;
            }
            if (!bandObj.GetProperty("Rows", out var rows) || rows == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetRowCountInternal), "'Rows'");
                return -1;
            }
            if (!rows.GetProperty("Count", out var rowCount) || rowCount == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetRowCountInternal), "'Count'");
                return -1;
            }
            var retVal = (int)rowCount;
            ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Verbose, "UltraWinGridTranslator.GetRowCountInternal: {0}", retVal);
            return retVal;
        }

        /// <summary>
        /// Calls Columns.GetItem(columnId), then reads Header.Caption and casts it to string. Each
        /// failed step returns "-1".
        /// </summary>
        private string GetColumnHeaderInternal(object ultraGrid, string path, int columnId)
        {
            var columnsObj = GetColumnsInternal(ultraGrid, path);
            if (columnsObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetColumnHeaderInternal), "'columnsObj'");
                return DEFAULT_RETURN;
            }
            // Passed as an object array so the by-name invoke can match GetItem's integer
            // parameter.
            object[] args = [Convert.ToInt32(columnId)];
            if (!columnsObj.InvokeMethod(args, "GetItem", out var columnObj) || columnObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetColumnHeaderInternal), "GetItem");
                return DEFAULT_RETURN;
            }
            if (!columnObj.GetProperty("Header", out var headerObj) || headerObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetColumnHeaderInternal), "Header");
                return DEFAULT_RETURN;
            }
            if (!headerObj.GetProperty("Caption", out var headerCaption) || headerCaption == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetColumnHeaderInternal), "Header.Caption");
                return DEFAULT_RETURN;
            }
            return (string)headerCaption;
        }

        /// <summary>
        /// Returns the first column whose caption equals columnName under case-sensitive ordinal
        /// comparison, scanning indexes 0 to Count-1. It returns -1 when the count is unavailable
        /// or nothing matches.
        /// </summary>
        private int GetColumnByColumnNameInternal(object ultraGrid, string path, string columnName)
        {
            var columnCount = GetColumnCountInternal(ultraGrid, path);
            if (columnCount == -1)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetColumnCountInternal), "column count");
                return -1;
            }
            // Each iteration re-resolves the band and columns through GetColumnHeaderInternal. A
            // band with n columns costs n full path walks.
            for (var i = 0; i < columnCount; i++)
            {
                var curColumnCaption = GetColumnHeaderInternal(ultraGrid, path, i);
                if (string.Equals(curColumnCaption, columnName))
                {
                    return i;
                }
            }
            ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.GetColumnByColumnNameInternal: did not find <{0}> at path: <{1}>", columnName, path);
            return -1;
        }

        /// <summary>
        /// Clicks the cell the way a user would. It focuses the grid, finds the cell's on-screen
        /// rectangle, moves the system cursor to its centre and presses mouse buttons. The cell
        /// must therefore be drawn and the grid visible.
        /// </summary>
        private void ClickCellInternal(object ultraGrid, TranslatorClick click, string path, int row, int column)
        {
            var cellObj = GetUltraGridCell(ultraGrid, path, row, column, out var rowObj);
            if (cellObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(ClickCellInternal), "Cell");
                return;
            }
            // The grid is assumed to be a Control here: PointToScreen and Focus are called on it.
            var control = ultraGrid as Control;
            control.Focus();
            // GetUIElement with no arguments returns an element only while the cell is drawn. A
            // cell scrolled out of view gives null the first time.
            if (!cellObj.InvokeOverloadedMethod(null, "GetUIElement", [], out var uiElementObj) || uiElementObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(ClickCellInternal), "UIElement pass 1");
            }
            // On a miss the cell is scrolled into view and the lookup is tried once more; a second
            // miss gives up without clicking.
            if (uiElementObj == null)
            {
                ScrollCellToVisibleRegion(ultraGrid, rowObj, cellObj);
                if (!cellObj.InvokeOverloadedMethod(null, "GetUIElement", [], out uiElementObj) || uiElementObj == null)
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(ClickCellInternal), "UIElement pass 2");
                    return;
                }
            }
            if (!uiElementObj.GetProperty("Rect", out var rectObj) || rectObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(ClickCellInternal), "UIElement.Rect");
                return;
            }
            // Rect is in grid client coordinates, so it is converted to screen coordinates before
            // positioning the cursor.
            var realRect = (Rectangle)rectObj;

            var ptScreen = control.PointToScreen(new Point(realRect.X, realRect.Y));
            // Centre of the cell: for a rect at client (100,40) sized 80x20, and a grid client
            // origin at screen (500,300), ptScreen is (600,340) and the cursor goes to (640,350).
            var ptCenter = new Point(ptScreen.X + (realRect.Width/2), ptScreen.Y + (realRect.Height/2));
            Cursor.Position = ptCenter;
            // Every click kind begins with this single left click. The switch only adds the second
            // left press for a double click, or the right presses for the right-click kinds.
            Utilities.MouseSimulator.ClickLeftMouseButton(1);
            switch (click)
            {
                case TranslatorClick.Click:
                default:
                    break;
                case TranslatorClick.DblClick:
                    System.Threading.Thread.Sleep(CLICK_DELAY);
                    Utilities.MouseSimulator.ClickLeftMouseButton(1);
                    break;
                case TranslatorClick.RClick:
                    Utilities.MouseSimulator.ClickRightMouseButton(1);
                    break;
                case TranslatorClick.RDblClick:
                    Utilities.MouseSimulator.ClickRightMouseButton(1);
                    System.Threading.Thread.Sleep(CLICK_DELAY);
                    Utilities.MouseSimulator.ClickRightMouseButton(1);
                    break;
            }
        }

        /// <summary>
        /// Makes the row the first visible row of the active row scroll region. It then asks that
        /// region to scroll the cell horizontally into the active column scroll region. Failing to
        /// set FirstRow is only traced, so the cell scroll is still attempted.
        /// </summary>
        private void ScrollCellToVisibleRegion(object ultraGrid, object rowObj, object cellObj)
        {
            if (!ultraGrid.GetProperty("ActiveRowScrollRegion", out var rowScrollRegion) || rowScrollRegion == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(ScrollCellToVisibleRegion), "ActiveRowScrollRegion");
                return;
            }
            if (!ultraGrid.GetProperty("ActiveColScrollRegion", out var colScrollRegion) || colScrollRegion == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(ScrollCellToVisibleRegion), "ActiveColScrollRegion");
                return;
            }
            if (!rowScrollRegion.SetProperty(rowObj, "FirstRow"))
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Info, "UltraWinGridTranslator.ScrollCellToVisibleRegion: Failed to set 'FirstRow'");
            }
            // The overload is chosen by the runtime types of the cell and the column scroll
            // region.
            Type[] argTypes = [cellObj.GetType(), colScrollRegion.GetType()];
            object?[] args = [cellObj, colScrollRegion];
            if (!rowScrollRegion.InvokeOverloadedMethod(args, "ScrollCellIntoView", argTypes, out var _))
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Info, LOG_MESSAGE, nameof(ScrollCellToVisibleRegion), "ScrollCellIntoView");
                return;
            }
        }
        /// <summary>
        /// Maps a path to the object whose Rows hold the target rows. An empty or null path returns
        /// the grid itself. "R/2" returns child band R of root row 2. Longer paths descend through
        /// GetChildBand.
        /// </summary>
        private object? GetBand(object ultraGrid, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return ultraGrid;
            }
            var rows = GetBandRows(ultraGrid);
            if (rows == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(GetBand), "'Grid.Rows'");
                return null;
            }
            // Splitting on "//" uses StringSplitOptions.None, so empty segments are kept and then
            // fail to parse in GetParsedBandRow.
            var pathSegments = path.Split([PATH_SEPARATOR], StringSplitOptions.None);
            if (!GetParsedBandRow(pathSegments[0], out var band, out var row))
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "UltraWinGridTranslator.GetBand: Failed to parse pathSegments[0], Path: <{0}>", path);
                return null;
            }
            // The first segment's row number must index an existing root row; -1 or a value at or
            // past the root row count returns null.
            if (row < 0 || row >= rows.Length)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.GetBand: Row out of range");
                return null;
            }
            // When more segments follow, the first segment's band key is not consulted; only its
            // row number selects the root row that GetChildBand starts from.
            if (pathSegments.Length > 1)
            {
                return GetChildBand(rows[row], pathSegments.Skip(1).ToArray());
            }
            var chidBandObj = GetRowBand(rows[row], band);
            if (chidBandObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.GetBand: Failed to find target ChildBand: {0}", band);
                return null;
            }
            return chidBandObj;
        }

        /// <summary>
        /// Recursive step of the path walk. The segment's band key picks a child band of rowObj. If
        /// more segments remain, the segment's row number picks a row in that band and the walk
        /// continues. For "R/2//C/5", GetBand hands root row 2 and ["C/5"] here, and child band C
        /// is returned.
        /// </summary>
        private object? GetChildBand(object rowObj, string[] pathSegments)
        {
            // Callers here only pass non-empty arrays: GetBand requires more than one segment, and
            // the recursion requires more than one remaining.
            if (pathSegments.Length == 0)
            {
                throw new ArgumentNullException("GetChildBand: pathSegments.Length == 0");
            }
            if (!GetParsedBandRow(pathSegments[0], out var band, out var row))
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "UltraWinGridTranslator.GetChildBand: Failed to parse Path Segment");
                return null;
            }
            var chidBandObj = GetRowBand(rowObj, band);
            if (chidBandObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.GetChildBand: Failed to find target ChildBand: {0}", band);
                return null;
            }
            // With one segment left the child band is the result, and that segment's row number is
            // not used. The last segment of a path therefore names the band, while the row it
            // holds is given separately by the caller.
            if (pathSegments.Length == 1)
            {
                return chidBandObj;
            }
            var rows = GetBandRows(chidBandObj);
            if (rows == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(GetChildBand), "'Grid.Rows'");
                return null;
            }
            if (row < 0 || row >= rows.Length)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.GetChildBand: Row out of range");
                return null;
            }
            ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Verbose, "UltraWinGridTranslator.GetChildBand: Recursing");
            return GetChildBand(rows[row], pathSegments.Skip(1).ToArray());
        }

        /// <summary>
        /// Copies a band's Rows into an array so a path segment's row number can be range-checked
        /// and indexed. It returns null when Rows is missing or is not an ICollection.
        /// </summary>
        private object[]? GetBandRows(object bandObj)
        {
            if (!bandObj.GetProperty("Rows", out var rowsCollection) || rowsCollection == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, LOG_MESSAGE, nameof(GetBandRows), "'Rows'");
                return null;
            }
            if (rowsCollection is not ICollection collection)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "UltraWinGridTranslator.GetBandRows: Rows Collection is null");
                return null;
            }
            var objArr = new object[collection.Count];
            collection.CopyTo(objArr, 0);
            return objArr;
        }
        /// <summary>
        /// Searches the row's ChildBands for the entry whose Key equals bandKey and returns it, or
        /// null when none matches. Entries whose Key cannot be read are skipped but still counted,
        /// so i stays aligned with positions in the copied array.
        /// </summary>
        private object? GetRowBand(object rowObj, string bandKey)
        {
            if (!rowObj.GetProperty("ChildBands", out var rowBands) || rowBands == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(GetRowBand), "'ChildBands'");
                return null;
            }
            if (rowBands is not ICollection collection)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "UltraWinGridTranslator.GetRowBand: ChildBands Collection is null");
                return null;
            }
            // The copy is indexed with the position reached by the foreach. This relies on CopyTo
            // and enumeration visiting the child bands in the same order.
            var objArr = new object[collection.Count];
            collection.CopyTo(objArr, 0);
            var found = false;
            var i = -1;
            foreach (var childBand in collection)
            {
                i++;
                if (!childBand.GetProperty("Key", out var keyObj) || keyObj == null)
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Info, "UltraWinGridTranslator.GetRowBand: Failed to get 'ChildBand[{0}].Key'", i);
                    continue;
                }
                var curKey = (string)keyObj;
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Verbose, "UltraWinGridTranslator.GetRowBand: 'ChildBand[{0}].Key': {1}, Target Key: {2}", i, curKey, bandKey);
                // string.CompareTo compares under the current culture, so keys equal under that
                // culture's rules are treated as a match.
                if (curKey.CompareTo(bandKey) == 0)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.GetRowBand: Failed to find target ChildBand");
                return null;
            }
            return objArr[i];
        }

        /// <summary>
        /// Splits one segment on '/' into band key and row number. "C/5" gives ("C",5). "C",
        /// "A/B/3" and "C/x" all fail. A negative number such as "C/-1" parses and is rejected
        /// later by the range checks.
        /// </summary>
        private bool GetParsedBandRow(string pathSegment, out string band, out int row)
        {
            band = string.Empty;
            row = -1;
            var parsedPath = pathSegment.Split([BAND_ROW_SEPARATOR], StringSplitOptions.None);
            if (parsedPath.Length != 2)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "GetParsedBandRow: parsedPath.Length != 2");
                return false;
            }
            band = parsedPath[0];
            if (!int.TryParse(parsedPath[1], out row))
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Error, "UltraWinGridTranslator.GetParsedBandRow: Failed to parse 'Row'");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the path that GetBand understands for the band containing rowObj. It walks up
        /// through ParentRow, prepending each ancestor's "key/index". A root row gives an empty
        /// string. Failures before any ancestor is read give an empty string, and failures while
        /// reading an ancestor give "-1".
        /// </summary>
        private string BuildReversePath(object rowObj)
        {
            var retVal = string.Empty;
            if (!rowObj.GetProperty("Index", out var indexObj) || indexObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(BuildReversePath), "'Row.Index'");
                return retVal;
            }
            if (!rowObj.GetProperty("Band", out var bandObj) || bandObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(BuildReversePath), "Band");
                return retVal;
            }
            if (!bandObj.GetProperty("Key", out var keyObj) || keyObj == null)
            {
                ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(BuildReversePath), "Band.Key");
                return retVal;
            }
            var key = (string)keyObj;

            // Is there a parent row? If not, then we're done.
            if (!rowObj.GetProperty("ParentRow", out var parentObj) || parentObj == null)
            {
                return retVal;
            }
            // The row's own segment is written first with a leading "//". Each ancestor is then
            // prepended, and only the topmost one is added without a separator.
            retVal = $"{PATH_SEPARATOR}{key}{BAND_ROW_SEPARATOR}{(int)indexObj}";

            // We know we have a parent row at this point, so iterate until we don't.
            while (parentObj != null)
            {
                // Example: a child row at index 5 in band C under root row 2 of band R. It starts
                // as "//C/5", and the root is prepended as "R/2", giving "R/2//C/5".
                if (!parentObj.GetProperty("Band", out bandObj) || bandObj == null)
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(BuildReversePath), "Band");
                    return DEFAULT_RETURN;
                }
                if (!bandObj.GetProperty("Key", out keyObj) || keyObj == null)
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, LOG_MESSAGE, nameof(BuildReversePath), "Band.Key");
                    return DEFAULT_RETURN;
                }
                key = (string)keyObj;
                if (!parentObj.GetProperty("Index", out indexObj) || indexObj == null)
                {
                    ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Warning, "UltraWinGridTranslator.BuildReversePath: Failed to get 'Index' for ParentRow, Path: <{0}>", retVal);
                    return DEFAULT_RETURN;
                }
                // The out variable parentObj is overwritten with the next ancestor. A null result
                // marks the topmost row and ends the loop after its segment is prepended without
                // "//".
                if (!parentObj.GetProperty("ParentRow", out parentObj) || parentObj == null)
                {
                    retVal = $"{key}{BAND_ROW_SEPARATOR}{(int)indexObj}" + retVal;
                    break;
                }
                // Intermediate ancestors keep their "//" prefix so segments stay separated, e.g.
                // "//B/1" prepended to "//C/5" gives "//B/1//C/5" before the root is added.
                retVal = $"{PATH_SEPARATOR}{key}{BAND_ROW_SEPARATOR}{(int)indexObj}" + retVal;
            }
            ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Verbose, "UltraWinGridTranslator.BuildReversePath: <{0}>", retVal);
            return retVal;
        }
        #endregion
    }
}
