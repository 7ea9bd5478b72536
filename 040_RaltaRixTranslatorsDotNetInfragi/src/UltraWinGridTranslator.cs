/*
 * Exposes an UltraGrid to the virtual tree-grid interface, reaching every grid member only through
 * object references, member names and reflection helpers. The public methods resolve the grid from
 * an ObjectUri with VerifyUltraGrid and locate a band from an optional path with GetBand and
 * GetChildBand. They then read or write rows, cells, headers and selection, or move the real
 * cursor and click at a cell's screen centre. In the other direction, SubscribeToEvents wires grid
 * and child-control events, and the handlers work out row, column and path and raise named cell
 * events through ThrowEvent. Paths are "band/row" segments joined by "//": BuildReversePath writes
 * them and GetBand reads them. Timestamp fields drop repeat click, double-click and selection
 * events within 100 ms, and two fields remember the last selected cell and row.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Security.Permissions;
using System.Threading;
using Translators.DotNet.Common;
using Torrovio.Interop;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    ///  Infragistics UltraWinGrid Translator
    /// </summary>
    public class UltraWinGridTranslator : InfragisticsTranslatorBase, IVirtualTreeGrid
    {
        #region Constants

        /// <summary>
        /// Failure sentinel for the string-valued members, and the starting path in every event
        /// handler. An event carrying the path "-1" means no path could be worked out, which is
        /// different from the empty path BuildReversePath gives for a top-band row.
        /// </summary>
        private const string DEFAULT_RETURN = "-1";
        /// <summary>
        /// Trace format whose first argument is the calling method's name and whose second is what
        /// could not be read. For example, ("GetCellValue", "Cell") gives
        /// "UltraWinGridTranslator.GetCellValue: Failed to get Cell".
        /// </summary>
        private const string LOG_MESSAGE = "UltraWinGridTranslator.{0}: Failed to get {1}";

        /// <summary>
        /// Short type name used by the event subscription code and the event handlers. Supports
        /// uses the full name in ULTRA_WINGRID instead.
        /// </summary>
        private const string ULTRA_GRID = "UltraGrid";
        /// <summary>
        /// Pause in milliseconds between the consecutive simulated clicks that ClickCellInternal
        /// sends for DoubleClick and MultiRightClick.
        /// </summary>
        private const int CLICK_DELAY = 40; //milliseconds
        /// <summary>
        /// Full type name that Supports matches an object's type against.
        /// </summary>
        private const string ULTRA_WINGRID = "Infragistics.Win.UltraWinGrid.UltraGrid";
        /// <summary>
        /// Full name of the cell type. GetUltraGridCellType looks it up in the grid's assembly so
        /// that GetContext can be asked for the cell under a point.
        /// </summary>
        private const string GRID_CELL = "Infragistics.Win.UltraWinGrid.UltraGridCell";
        /// <summary>
        /// Separates path segments, one segment per band level. For example, "Top/5//Sub/2" is
        /// split into "Top/5" and "Sub/2".
        /// </summary>
        private const string PATH_SEPARATOR = "//";
        /// <summary>
        /// Splits a single segment into its band key and row index. Each segment must contain
        /// exactly one of these, so "Top/5" parses and "A/B/5" does not.
        /// </summary>
        private const char BAND_ROW_SEPARATOR = '/';

        #endregion Constants


        #region Variables

        /// <summary>
        /// Ticks of the last click event raised. OnUltraGridClick and OnUltraGridEditorClick share
        /// it, so when both fire for one mouse click, only the first one inside the 100 ms window
        /// reports it.
        /// </summary>
        private long lastTimeClickSent;
        /// <summary>
        /// Ticks of the last double-click event raised. The grid double-click handler, the
        /// DoubleClickCell handler and the editor double-click handler all share it, so only one of
        /// them reports per window.
        /// </summary>
        private long lastTimeDblClickSent;

        /// <summary>
        /// Ticks of the last selection event raised. It starts at zero, so the first
        /// AfterSelectChange always passes the 100 ms check.
        /// </summary>
        private long mLastTimeSelectedSent;
        /// <summary>
        /// Last cell seen in a non-empty cell selection. When AfterSelectChange fires with no cells
        /// selected, the handler reports this cell instead of nothing.
        /// </summary>
        private object mMostRecentlySelectedCell;
        /// <summary>
        /// Last selected row whose Index could be read. It is the row-mode fallback when the grid
        /// reports no selected rows.
        /// </summary>
        private object mMostRecentlySelectedRow;

        #endregion Variables

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="UltraWinGridTranslator"/> class.
        /// </summary>
        /// <param name="virtualBroker">The virtual broker.</param>
        /// <param name="invokeManagementService">The event manager.</param>
        public UltraWinGridTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        #endregion

        #region IObjectTranslator Members

        /// <summary>
        /// Supportses the specified object.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <returns></returns>
        public override bool Supports(object o)
        {
            // A null object is never supported. Every other IObjectTranslator member below starts
            // with this check through Supports.
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.Supports: o is null");
                return false;
            }

            var type = o.GetType();
            // Matching is done against the full grid type name as a string, not against a Type
            // object.
            if (type.IsSubclassOf(ULTRA_WINGRID))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.Supports.IsGridControl: {0} in {1}", type, type.Module.Name);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Virtuals the interface name of the type.
        /// </summary>
        /// <param name="o">The object o.</param>
        /// <returns></returns>
        public override string VirtualInterfaceTypeName(object o)
        {
            // Returns an assembly-qualified "Type,Assembly" name for supported grids, and an empty
            // string for anything else.
            if (Supports(o))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.VirtualInterfaceTypeName: RaltaRix.Virtual.Interfaces.IVirtualTreeGrid,RaltaRix.Virtual.Interfaces");
                return "RaltaRix.Virtual.Interfaces.IVirtualTreeGrid,RaltaRix.Virtual.Interfaces";
            }
            return string.Empty;

        }

        /// <summary>
        /// Targets the name of the type.
        /// </summary>
        /// <param name="o">The object o.</param>
        /// <returns></returns>
        public override string TargetTypeName(object o)
        {
            // Same pattern as VirtualInterfaceTypeName: an assembly-qualified target name for a
            // grid, and an empty string for anything Supports rejects.
            if (Supports(o))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.TargetTypeName: RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTreeGrid,RaltaRix.Adapters.Virtual");
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTreeGrid,RaltaRix.Adapters.Virtual";
            }
            return string.Empty;
        }

        #endregion

        #region IVirtualGrid Methods

        /// <summary>
        /// Overloads without a path pass string.Empty. GetBand maps that to the grid object itself,
        /// so they work on the top-level rows.
        /// </summary>
        public virtual int GetRowCount(ref ObjectUri o)
        {
            return GetRowCount(ref o, string.Empty);
        }

        /// <summary>
        /// Returns the number of rows in the band that the path selects, or -1 when a step fails.
        /// An ObjectUri the broker cannot resolve throws from VerifyUltraGrid instead of returning
        /// -1.
        /// </summary>
        public virtual int GetRowCount(ref ObjectUri o, string path)
        {
            object objOut = VerifyUltraGrid(o, "GetRowCount");
            return GetRowCountInternal(objOut, path);
        }

        public virtual int GetColumnCount(ref ObjectUri o)
        {
            return GetColumnCount(ref o, string.Empty);
        }

        /// <summary>
        /// Returns the column count of the band that the path selects, worked out by
        /// GetColumnsInternal, or -1 on failure.
        /// </summary>
        public virtual int GetColumnCount(ref ObjectUri o, string path)
        {
            object objOut = VerifyUltraGrid(o, "GetColumnCount");
            return GetColumnCountInternal(objOut, path);
        }

        /// <summary>
        /// Returns the Index of the single selected row. For a row in a child band this is its
        /// position among its siblings, so use GetSelectedRowPath to learn which parent row it
        /// belongs to. Returns -1 when no row or several rows are selected.
        /// </summary>
        public virtual int GetSelectedRow(ref ObjectUri o)
        {
            object objOut = VerifyUltraGrid(o, "GetSelectedRow");
            object selectedRowObj = GetSelectedRowInternal(objOut);

            if (selectedRowObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetSelectedRow", "'selectedRowObj'");
                return -1;
            }

            object indexObj;
            if (!Utilities.GetProperty(selectedRowObj, null, "Index", out indexObj)
                || indexObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetSelectedRow", "Index");
                return -1;
            }

            // This unboxing cast needs Index to be a boxed int; any other type throws
            // InvalidCastException here.
            return (int)indexObj;
        }

        /// <summary>
        /// Returns an empty string for a selected top-band row, a path such as "Top/5//Sub/2" for a
        /// child row, and "-1" when not exactly one row is selected.
        /// </summary>
        public string GetSelectedRowPath(ref ObjectUri o)
        {
            object objOut = VerifyUltraGrid(o, "GetSelectedRowPath");
            object selectedRowObj = GetSelectedRowInternal(objOut);

            if (selectedRowObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetSelectedRowPath", "'selectedRowObj'");
                return DEFAULT_RETURN;
            }

            string path = BuildReversePath(selectedRowObj);

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraWinGridTranslator.GetSelectedRowPath: <{0}>", path);
            return path;
        }

        public virtual int GetSelectedColumn(ref ObjectUri o)
        {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.GetSelectedColumn is not implmented");

            return -1;
        }

        public virtual string GetSelectedColumnPath(ref ObjectUri o)
        {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.GetSelectedColumnPath is not implmented");

            return DEFAULT_RETURN;
        }

        public virtual string GetCellValue(ref ObjectUri o, int row, int column)
        {
            return GetCellValue(ref o, row, column, string.Empty);
        }

        /// <summary>
        /// Finds the cell with GetUltraGridCell using the band from the path, the row index within
        /// that band and the column index within the row's cells. An index out of range throws
        /// rather than returning "-1".
        /// </summary>
        public virtual string GetCellValue(ref ObjectUri o, int row, int column, string path)
        {
            object objOut = VerifyUltraGrid(o, "GetCellValue");

            object rowObj;
            object cellObj = GetUltraGridCell(objOut, path, row, column, out rowObj);
            if (cellObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "GetCellValue", "Cell");
                return DEFAULT_RETURN;
            }

            object valueObj;
            // A cell whose Value is null gives the same "-1" as a cell that could not be found, so
            // callers cannot tell the two apart.
            if (!Utilities.GetProperty(cellObj, null, "Value", out valueObj)
                || valueObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "GetCellValue", "'Value'");
                return DEFAULT_RETURN;
            }

            // The string comes from the Value object's own ToString, not from any display text
            // property of the cell.
            string value = valueObj.ToString();
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraWinGridTranslator.GetCellValue: {0}", value);
            return value;
        }

        public virtual string GetColumnHeader(ref ObjectUri o, int columnId)
        {
            return GetColumnHeader(ref o, columnId, string.Empty);
        }

        /// <summary>
        /// Returns the header caption of the column at columnId in the band that the path selects,
        /// or "-1" when any step fails.
        /// </summary>
        public virtual string GetColumnHeader(ref ObjectUri o, int columnId, string path)
        {
            object objOut = VerifyUltraGrid(o, "GetColumnHeader");

            return GetColumnHeaderInternal(objOut, path, columnId);
        }

        public virtual int GetColumnIndexByHeader(ref ObjectUri o, string header)
        {
            return GetColumnIndexByHeader(ref o, header, string.Empty);
        }

        /// <summary>
        /// Searches the column captions of the band for an exact match and returns the first
        /// matching index, or -1.
        /// </summary>
        public virtual int GetColumnIndexByHeader(ref ObjectUri o, string header, string path)
        {
            object objOut = VerifyUltraGrid(o, "GetColumnIndexByHeader");

            return GetColumnByColumnNameInternal(objOut, path, header);
        }

        public virtual void SetCellValue(ref ObjectUri o, int row, int column, string value)
        {
            SetCellValue(ref o, row, column, value, string.Empty);
        }

        /// <summary>
        /// The string is assigned to the cell's Value as-is, with no conversion to a column data
        /// type here. A failed set is only traced, and the caller gets no result.
        /// </summary>
        public virtual void SetCellValue(ref ObjectUri o, int row, int column, string value, string path)
        {
            object objOut = VerifyUltraGrid(o, "SetCellValue");

            object rowObj;
            object cellObj = GetUltraGridCell(objOut, path, row, column, out rowObj);
            if (cellObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "SetCellValue", "Cell");
                return;
            }

            if (!Utilities.SetProperty(cellObj, value, null, "Value"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.SetCellValue: Failed to set 'Value'");
            }
        }

        public virtual void ClickCell(ref ObjectUri o, int row, int column)
        {
            ClickCell(ref o, row, column, string.Empty);
        }

        /// <summary>
        /// Moves the real mouse cursor and sends real input, so the grid's window must be on
        /// screen. See ClickCellInternal.
        /// </summary>
        public virtual void ClickCell(ref ObjectUri o, int row, int column, string path)
        {
            object objOut = VerifyUltraGrid(o, "ClickCell");

            ClickCellInternal(objOut, TranslatorClick.Click, path, row, column);
        }

        public virtual void DoubleClickCell(ref ObjectUri o, int row, int column)
        {
            DoubleClickCell(ref o, row, column, string.Empty);
        }

        /// <summary>
        /// Sends two left clicks CLICK_DELAY milliseconds apart at the cell's centre.
        /// </summary>
        public virtual void DoubleClickCell(ref ObjectUri o, int row, int column, string path)
        {
            object objOut = VerifyUltraGrid(o, "DoubleClickCell");

            ClickCellInternal(objOut, TranslatorClick.DoubleClick, path, row, column);
        }

        public virtual void RightClickCell(ref ObjectUri o, int row, int column)
        {
            RightClickCell(ref o, row, column, string.Empty);
        }

        /// <summary>
        /// At the cell's centre, ClickCellInternal first sends a left click and then a right click.
        /// </summary>
        public virtual void RightClickCell(ref ObjectUri o, int row, int column, string path)
        {
            object objOut = VerifyUltraGrid(o, "RightClickCell");

            ClickCellInternal(objOut, TranslatorClick.RightClick, path, row, column);
        }

        /// <summary>
        /// The grid is only checked for existence. It is not passed on, and ClickContextMenu
        /// receives nothing but the menu item text.
        /// </summary>
        public virtual void PerformClick(ref ObjectUri o, string menuItem)
        {
            VerifyUltraGrid(o, "PerformClick");

            InfragisticsTranslatorBase.ClickContextMenu(menuItem);
        }

        public virtual void SelectCell(ref ObjectUri o, int row, int column)
        {
            SelectCell(ref o, row, column, string.Empty);
        }

        /// <summary>
        /// Scrolls the cell into view before setting Selected to true. This overload always selects
        /// and never clears a selection.
        /// </summary>
        public virtual void SelectCell(ref ObjectUri o, int row, int column, string path)
        {
            object objOut = VerifyUltraGrid(o, "SelectCell");

            object rowObj;
            object cellObj = GetUltraGridCell(objOut, path, row, column, out rowObj);
            if (cellObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "SelectCell", "Cell");
                return;
            }

            // Scrolling uses the row returned by GetUltraGridCell, which becomes the first visible
            // row of the active scroll region.
            ScrollCellToVisibleRegion(objOut, rowObj, cellObj);

            if (!Utilities.SetProperty(cellObj, true, null, "Selected"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.SelectCell: Failed to set 'Selected'");
            }
        }

        public virtual void SelectRow(ref ObjectUri o, int row, bool value)
        {
            SelectRow(ref o, row, value, string.Empty);
        }

        /// <summary>
        /// The row index counts within the rows of the band that the path selects. The value
        /// argument lets the caller clear a row's selection as well as set it.
        /// </summary>
        public virtual void SelectRow(ref ObjectUri o, int row, bool value, string path)
        {
            object ultraGridObj = VerifyUltraGrid(o, "SelectRow");

            object bandObj = GetBand(ultraGridObj, path);
            if (bandObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.SelectRow: failed to get 'Band' for Path <{0}>", path);
                return;
            }

            object rowsObj;
            if (!Utilities.GetProperty(bandObj, null, "Rows", out rowsObj)
                || rowsObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "SelectRow", "'Rows'");
                return;
            }

            object rowToSelect;
            object[] indexArgs = { Convert.ToInt32(row) };
            // Rows are fetched through GetItem by reflection, not through an indexer. A null item
            // or a failed call is traced and the method returns without a change.
            if (!Utilities.InvokeMethod(rowsObj, indexArgs, "GetItem", out rowToSelect)
                || rowToSelect == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "SelectRow", "'GetItem' value for 'Rows'");
                return;
            }

            if (!Utilities.SetProperty(rowToSelect, value, null, "Selected"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.SelectRow: Failed to set 'Selected'");
            }
        }

        public virtual void SelectColumn(ref ObjectUri o, int column, bool value)
        {
            SelectColumn(ref o, column, value, string.Empty);
        }

        // A column of an UltraGrid is selected through its header (UltraGridColumn.Header.Selected).
        public virtual void SelectColumn(ref ObjectUri o, int column, bool value, string path)
        {
            object ultraGridObj = VerifyUltraGrid(o, "SelectColumn");

            // With an empty path the columns come from the grid's top-level rows' band. Otherwise
            // they come from the child band that GetBand found.
            object columnsObj = GetColumnsInternal(ultraGridObj, path);
            if (columnsObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "SelectColumn", "'Columns'");
                return;
            }

            object columnObj;
            object[] indexArgs = { Convert.ToInt32(column) };
            // The column index counts within that band's Columns collection, and is not a visible
            // display position.
            if (!Utilities.InvokeMethod(columnsObj, indexArgs, "GetItem", out columnObj)
                || columnObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "SelectColumn", "'GetItem' value for 'Columns'");
                return;
            }

            object headerObj;
            if (!Utilities.GetProperty(columnObj, null, "Header", out headerObj)
                || headerObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "SelectColumn", "'Header'");
                return;
            }

            if (!Utilities.SetProperty(headerObj, value, null, "Selected"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.SelectColumn: Failed to set 'Selected'");
            }
        }

        #region IVirtualTreeGrid Methods

        public virtual void EnsureVisible(ref ObjectUri o, int row, int column)
        {
            EnsureVisible(ref o, row, column, string.Empty);
        }

        /// <summary>
        /// Uses the same cell lookup as SelectCell but only scrolls, so the selection is left
        /// unchanged.
        /// </summary>
        public virtual void EnsureVisible(ref ObjectUri o, int row, int column, string path)
        {
            object objOut = VerifyUltraGrid(o, "EnsureVisible");

            object rowObj;
            object cellObj = GetUltraGridCell(objOut, path, row, column, out rowObj);
            if (cellObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "EnsureVisible", "Cell");
                return;
            }

            ScrollCellToVisibleRegion(objOut, rowObj, cellObj);
        }
        #endregion

        #endregion

        #region Virtual Events

        /// <summary>
        /// The accessors store nothing. Handlers below pass these event names as strings to
        /// ThrowEvent, so renaming an event here does not change what receivers get.
        /// </summary>
        public virtual event VirtualGridCellEventDelegate GridCellClicked
        {
            add { }
            remove { }
        }

        /// <summary>
        /// The tree variants of the events carry the band path in addition to row and column, as
        /// raised by the handlers below.
        /// </summary>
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

        #endregion Virtual Events

        #region PRIVATE Methods

        #region Event Handling

        /// <summary>
        /// Subscribes to the events.
        /// </summary>
        /// <param name="o">o.</param>
        public override void SubscribeToEvents(object o)
        {
            // The base subscription runs first. The grid-specific wiring below applies only when
            // the object's type matches the short grid name.
            base.SubscribeToEvents(o);

            if (o != null && o.GetType().IsSubclassOf(ULTRA_GRID))
            {
                // Both timestamps are reset to now, so any click or double-click within 100 ms
                // after subscribing is dropped.
                lastTimeClickSent = DateTime.Now.Ticks;
                lastTimeDblClickSent = DateTime.Now.Ticks;

                // Plain Control events catch clicks on the grid surface. ControlAdded and
                // ControlRemoved attach and detach handlers on child controls as they come and go.
                var uiObj = o as Control;
                if (uiObj != null)
                {
                    uiObj.DoubleClick += OnUltraGridDoubleClick;
                    uiObj.Click += OnUltraGridClick;
                    uiObj.ControlAdded += OnUltraGridControlAdded;
                    uiObj.ControlRemoved += OnUltraGridControlRemoved;
                }

                // DoubleClickCell and AfterSelectChange use grid-specific delegate types, so they
                // are bound by reflection rather than with the += operator.
                AddDoubleClickCellHandler(o);
                AddAfterSelectChangeHandler(o);
            }
        }

        /// <summary>
        /// UnSubscribes from all the events.
        /// </summary>
        /// <param name="o"></param>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            if (o != null && o.GetType().IsSubclassOf(ULTRA_GRID))
            {
                // Unsubscribing also resets the timestamps, in the same way as SubscribeToEvents.
                lastTimeClickSent = DateTime.Now.Ticks;
                lastTimeDblClickSent = DateTime.Now.Ticks;

                var uiObj = o as Control;
                if (uiObj != null)
                {
                    uiObj.DoubleClick -= OnUltraGridDoubleClick;
                    uiObj.Click -= OnUltraGridClick;
                    uiObj.ControlAdded -= OnUltraGridControlAdded;
                    uiObj.ControlRemoved -= OnUltraGridControlRemoved;
                }

                // Removal builds new delegates from the same target and method. Delegate equality
                // compares exactly those, so the handlers added earlier are the ones removed.
                RemoveDoubleClickCellHandler(o);
                RemoveAfterSelectChangeHandler(o);
            }
        }

        /// <summary>
        /// Add an event handler for a grid cell being double-clicked to the UltraGrid
        /// </summary>
        /// <param name="ultraGrid">The UG grid object.</param>
        private void AddDoubleClickCellHandler(object ultraGrid)
        {
            // The event is looked up by name on the runtime type. If it is missing, the handler is
            // not attached and only a warning is traced.
            var evtInfo = ultraGrid.GetType().GetEvent("DoubleClickCell");
            if (evtInfo == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "AddDoubleClickCellHandler", "'DoubleClickCell', event will not fire");
                return;
            }

            // The handler's parameters are (object, object), so assigning it to Action<object,
            // EventArgs> is allowed. The Action serves only to supply Target and Method to
            // CreateDelegate.
            Action<object, EventArgs> evtHandler = OnUltraGridDoubleClickCell;
            // CreateDelegate binds the method to the event's own handler type. Since both of its
            // parameters are object, any sender and event-args types are accepted.
            var dlg = Delegate.CreateDelegate(evtInfo.EventHandlerType, evtHandler.Target, evtHandler.Method);
            if (dlg == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "AddDoubleClickCellHandler", "converted event handler, event will not fire");
                return;
            }
            evtInfo.AddEventHandler(ultraGrid, dlg);
        }

        /// <summary>
        /// Removes the double-click cell handler for an UltraGrid.
        /// </summary>
        /// <param name="ultraGrid">The UG grid object.</param>
        private void RemoveDoubleClickCellHandler(object ultraGrid)
        {
            // A grid without the event returns quietly. Unlike the add path, it traces nothing.
            var evtInfo = ultraGrid.GetType().GetEvent("DoubleClickCell");
            if (evtInfo == null)
            {
                return;
            }

            Action<object, EventArgs> evtHandler = OnUltraGridDoubleClickCell;
            var dlg = Delegate.CreateDelegate(evtInfo.EventHandlerType, evtHandler.Target, evtHandler.Method);
            if (dlg == null)
            {
                return;
            }

            evtInfo.RemoveEventHandler(ultraGrid, dlg);
        }

        /// <summary>
        /// Adds an event handler for selection within the UltraGrid being changed.
        /// </summary>
        /// <param name="ultraGrid">The UG grid object.</param>
        private void AddAfterSelectChangeHandler(object ultraGrid)
        {
            // OnUltraGridSelectionChanged takes EventArgs as its second parameter. Binding it to
            // AfterSelectChange's handler type therefore needs that event's args type to derive
            // from EventArgs.
            var evtInfo = ultraGrid.GetType().GetEvent("AfterSelectChange");
            if (evtInfo == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "AddAfterSelectChangeHandler", "'AfterSelectChange', event will not fire");
                return;
            }

            Action<object, EventArgs> evtHandler = OnUltraGridSelectionChanged;
            var dlg = Delegate.CreateDelegate(evtInfo.EventHandlerType, evtHandler.Target, evtHandler.Method);
            if (dlg == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "AddAfterSelectChangeHandler", "converted event handler, event will not fire");
                return;
            }
            evtInfo.AddEventHandler(ultraGrid, dlg);
        }

        /// <summary>
        /// Removes the after-select-change handler for an UltraGrid.
        /// </summary>
        /// <param name="ultraGrid">The UG grid object.</param>
        private void RemoveAfterSelectChangeHandler(object ultraGrid)
        {
            // Mirrors AddAfterSelectChangeHandler. It rebuilds an equal delegate so that
            // RemoveEventHandler detaches the one added earlier.
            var evtInfo = ultraGrid.GetType().GetEvent("AfterSelectChange");
            if (evtInfo == null)
            {
                return;
            }

            Action<object, EventArgs> evtHandler = OnUltraGridSelectionChanged;
            var dlg = Delegate.CreateDelegate(evtInfo.EventHandlerType, evtHandler.Target, evtHandler.Method);
            if (dlg == null)
            {
                return;
            }

            evtInfo.RemoveEventHandler(ultraGrid, dlg);
        }

        /// <summary>
        /// Event handler for changing the selection within an UltraGrid.
        /// </summary>
        /// <param name="sender">The UG grid object.</param>
        /// <param name="e">Event args.</param>
        private void OnUltraGridSelectionChanged(object sender, EventArgs e)
        {
            // Local value that the boxed SelectTypeCell and SelectTypeRow settings are compared
            // against after being cast to int.
            const int selectTypeNone = 1;

            try
            {
                // 1000 * 1000 ticks are 1,000,000 × 100 ns, which is 100 ms. For example, two
                // selection changes 60 ms apart raise only one event. The timestamp is set only
                // when an event is raised, so dropped calls do not extend the window.
                if ((DateTime.Now.Ticks - mLastTimeSelectedSent) <= 1000 * 1000)
                {
                    return;
                }

                if (sender != null && sender.GetType().IsSubclassOf(ULTRA_GRID))
                {
                    object overrideObj;
                    // The selection modes are read from DisplayLayout.Override. If it,
                    // SelectTypeCell or SelectTypeRow cannot be read, no event is raised.
                    if (!GetUltraGridLayoutOverride(sender, out overrideObj))
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnUltraGridSelectionChanged", "'DisplayLayoutOverride'");
                        return;
                    }

                    object selectTypeCellObj;
                    if (!Utilities.GetProperty(overrideObj, null, "SelectTypeCell", out selectTypeCellObj)
                        || selectTypeCellObj == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnUltraGridSelectionChanged", "'SelectTypeCell'");
                        return;
                    }

                    object selectTypeRowObj;
                    if (!Utilities.GetProperty(overrideObj, null, "SelectTypeRow", out selectTypeRowObj)
                        || selectTypeRowObj == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnUltraGridSelectionChanged", "'SelectTypeRow'");
                        return;
                    }

                    int rowTgt = -1;
                    int colTgt = -1;
                    string path = DEFAULT_RETURN;

                    bool gotCellData = false;

                    // Cell selection is tried first, and only when the cell selection mode is not
                    // the local none value.
                    if ((int)selectTypeCellObj != selectTypeNone)
                    {
                        object[] selectedCells;
                        if (GetUltraGridSelectedCells(sender, out selectedCells))
                        {
                            // Only the first selected cell is reported and remembered. With
                            // several cells selected, the others are ignored.
                            if (selectedCells.Length > 0)
                            {
                                GetUltraGridCellIndices(selectedCells[0], ref rowTgt, ref colTgt);
                                GetUltraGridCellPath(selectedCells[0], ref path);
                                mMostRecentlySelectedCell = selectedCells[0];
                                gotCellData = true;
                            }
                            else if (mMostRecentlySelectedCell != null)
                            {
                                GetUltraGridCellIndices(mMostRecentlySelectedCell, ref rowTgt, ref colTgt);
                                GetUltraGridCellPath(mMostRecentlySelectedCell, ref path);
                                gotCellData = true;
                            }
                            else
                            {
                                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "OnUltraGridSelectionChanged", "a selected cell to provide row and column numbers");
                            }
                        }
                    }

                    object[] selectedRows;
                    // Rows are tried only when no cell data was found and the row selection mode
                    // is not none. In this mode colTgt stays -1.
                    if (!gotCellData
                        && (int)selectTypeRowObj != selectTypeNone
                        && GetUltraGridSelectedRows(sender, out selectedRows))
                    {
                        if (selectedRows.Length > 0)
                        {
                            // The path is built before the Index read, so a row whose Index fails
                            // still gives a path but reports row -1.
                            path = BuildReversePath(selectedRows[0]);

                            object indexObj;
                            if (Utilities.GetProperty(selectedRows[0], null, "Index", out indexObj)
                                && indexObj != null)
                            {
                                rowTgt = (int)indexObj;
                                mMostRecentlySelectedRow = selectedRows[0];
                            }
                            else
                            {
                                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnUltraGridSelectionChanged", "index of selected row # 0");
                            }
                        }
                        else if (mMostRecentlySelectedRow != null)
                        {
                            path = BuildReversePath(mMostRecentlySelectedRow);

                            object indexObj;
                            if (Utilities.GetProperty(mMostRecentlySelectedRow, null, "Index", out indexObj)
                                && indexObj != null)
                            {
                                rowTgt = (int)indexObj;
                            }
                            else
                            {
                                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnUltraGridSelectionChanged", "index of most recently selected row");
                            }
                        }
                    }

                    // Receivers identify the grid by the broker's id for the sender.
                    UInt64 id = Broker.GetObjectId(sender);

                    // Both the path-carrying and the flat event are always raised with the same
                    // numbers. When nothing could be found they carry -1, -1 and the path "-1".
                    ThrowEvent(id, "TreeGridCellSelected", rowTgt, colTgt, path);
                    ThrowEvent(id, "GridCellSelected", rowTgt, colTgt);

                    mLastTimeSelectedSent = DateTime.Now.Ticks;
                }
            }
            catch (Exception exc)
            {
                // Exceptions are traced and swallowed, so nothing propagates back into the grid's
                // event-raising code.
                ScoutInterop.TraceException(TraceSource.Framework, exc);
            }
        }

        /// <summary>
        /// Raised when a control is added to the control collection
        /// </summary>
        /// <param name="sender">The UG grid object</param>
        /// <param name="e">Event Arguments</param>
        private void OnUltraGridControlAdded(object sender, ControlEventArgs e)
        {
            // Each child control added to the grid gets the editor click and double-click
            // handlers. They share timestamps with the grid's own handlers.
            e.Control.Click += OnUltraGridEditorClick;
            e.Control.DoubleClick += OnUltraGridEditorDoubleClick;
        }

        /// <summary>
        /// Raised when a control is removed to the control collection
        /// </summary>
        /// <param name="sender">The UG grid object</param>
        /// <param name="e">Event Arguments</param>
        private void OnUltraGridControlRemoved(object sender, ControlEventArgs e)
        {
            // Detaches the same two handlers when the child control leaves the grid's Controls
            // collection.
            e.Control.Click -= OnUltraGridEditorClick;
            e.Control.DoubleClick -= OnUltraGridEditorDoubleClick;
        }

        /// <summary>
        /// For anything not caught by OnUltraGridEditorClick.
        /// Catch All.
        /// </summary>
        /// <param name="sender">The UG grid object</param>
        /// <param name="e">Event Arguments</param>
        private void OnUltraGridClick(object sender, EventArgs e)
        {
            try
            {
                // Confirmed: this event fires twice.  Also confirmed: OnUltraGridEditorClick
                // will catch more events, this should mostly catch custom button cell clicks

                if ((DateTime.Now.Ticks - lastTimeClickSent) <= 1000 * 1000)
                {
                    return;
                }

                // Only MouseEventArgs carry the button and position needed here. Any other args
                // are traced at verbose level and ignored.
                var evt = e as MouseEventArgs;
                if (evt != null)
                {
                    // Only left and right buttons are reported. A middle-button click is dropped
                    // without being traced.
                    if ((evt.Button == MouseButtons.Left || evt.Button == MouseButtons.Right)
                        && sender != null
                        && sender.GetType().IsSubclassOf(ULTRA_GRID))
                    {
                        int rowTgt = -1;
                        int colTgt = -1;
                        // The event position is in the grid's client coordinates, which is what
                        // the hit test in GetUltraGridCellFromPoint expects.
                        Point pt = new Point(evt.X, evt.Y);
                        string path = DEFAULT_RETURN;

                        object cellObj;
                        // Clicking somewhere that holds no cell, such as a header, still raises
                        // both events, with row -1, column -1 and path "-1".
                        if (GetUltraGridCellFromPoint(sender, pt, out cellObj))
                        {
                            GetUltraGridCellIndices(cellObj, ref rowTgt, ref colTgt);
                            GetUltraGridCellPath(cellObj, ref path);
                        }
                        else
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnUltraGridClick", "cell from point");
                        }

                        UInt64 id = Broker.GetObjectId(sender);
                        ThrowEvent(id, "TreeGridCellClicked", rowTgt, colTgt, path);
                        ThrowEvent(id, "GridCellClicked", rowTgt, colTgt);

                        // Stamping here suppresses the second notification of the same click from
                        // either click handler for the next 100 ms.
                        lastTimeClickSent = DateTime.Now.Ticks;
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.OnUltraGridClick: event={0}", e != null ? e.ToString() : "<null>");
                }
            }
            catch (Exception exc)
            {
                ScoutInterop.TraceException(TraceSource.Framework, exc);
            }
        }

        /// <summary>
        /// Target grid editor click for Event translation.
        /// </summary>
        /// <param name="sender">The UG grid object</param>
        /// <param name="e">Event Arguments</param>
        private void OnUltraGridEditorClick(object sender, EventArgs e)
        {
            try
            {
                // Confirmed: this event fires twice.  Also confirmed: OnUltraGridClick
                // will catch some events, this should mostly catch standard cell clicks

                if ((DateTime.Now.Ticks - lastTimeClickSent) <= 1000 * 1000)
                {
                    return;
                }

                // The args must be MouseEventArgs. Any other type is traced at verbose level and
                // no event is raised.
                var evt = e as MouseEventArgs;
                if (evt != null)
                {
                    if (evt.Button == MouseButtons.Left || evt.Button == MouseButtons.Right)
                    {
                        object ugridObj = null;

                        int xShift = 0;
                        int yShift = 0;

                        // A grid can be the sender when this handler is attached to a grid that is
                        // itself a child of another grid.
                        if (sender != null && sender.GetType().IsSubclassOf(ULTRA_GRID))
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraWinGridTranslator.OnUltraGridEditorClick: Event source is an UltraGrid");
                            ugridObj = sender;
                        }
                        else if (sender is Control)
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraWinGridTranslator.OnUltraGridEditorClick: Event source is an {0}", sender);
                            // Walks up from the child control, adding each control's Left and Top,
                            // until the parent is a grid. For example, with an editor at Left 50
                            // and Top 30 inside the grid, a click at (5, 4) becomes (55, 34) in
                            // grid coordinates.
                            do
                            {
                                xShift += ((Control)sender).Left;
                                yShift += ((Control)sender).Top;

                                sender = ((Control)sender).Parent;

                                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraWinGridTranslator.OnUltraGridEditorClick: Event source parent is an {0}", sender);
                            }
                            while (sender != null && !sender.GetType().IsSubclassOf(ULTRA_GRID));

                            // The loop also ends at a null parent. When no ancestor is a grid,
                            // ugridObj stays null and only a warning is traced.
                            if (sender != null && sender.GetType().IsSubclassOf(ULTRA_GRID))
                            {
                                ugridObj = sender;
                            }
                        }

                        if (ugridObj != null)
                        {
                            int rowTgt = -1;
                            int colTgt = -1;

                            Point pt = new Point(evt.X + xShift, evt.Y + yShift);
                            string path = DEFAULT_RETURN;

                            object cellObj;
                            // By this point sender has been replaced by the grid, so both the hit
                            // test and the broker id refer to the grid and not to the child
                            // control.
                            if (GetUltraGridCellFromPoint(sender, pt, out cellObj))
                            {
                                GetUltraGridCellIndices(cellObj, ref rowTgt, ref colTgt);
                                GetUltraGridCellPath(cellObj, ref path);
                            }
                            else
                            {
                                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnUltraGridEditorClick", "cell from point");
                            }

                            UInt64 id = Broker.GetObjectId(sender);
                            ThrowEvent(id, "TreeGridCellClicked", rowTgt, colTgt, path);
                            ThrowEvent(id, "GridCellClicked", rowTgt, colTgt);

                            // Shares lastTimeClickSent with OnUltraGridClick, so whichever handler
                            // runs first reports the click.
                            lastTimeClickSent = DateTime.Now.Ticks;
                        }
                        else
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.OnUltraGridEditorClick: Failed to get the UltraGrid from the event source");
                        }
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.OnUltraGridEditorClick: event={0}", e != null ? e.ToString() : "<null>");
                }
            }
            catch (Exception exc)
            {
                ScoutInterop.TraceException(TraceSource.Framework, exc);
            }
        }

        /// <summary>
        ///  Target grid double-click for Event translation.
        /// </summary>
        /// <param name="sender">The UG grid object</param>
        /// <param name="e">Event Arguments</param>
        private void OnUltraGridDoubleClick(object sender, EventArgs e)
        {
            try
            {
                // Shares lastTimeDblClickSent with the DoubleClickCell and editor double-click
                // handlers, so only one of them reports within 100 ms.
                if ((DateTime.Now.Ticks - lastTimeDblClickSent) <= 1000 * 1000)
                {
                    return;
                }

                var evt = e as MouseEventArgs;
                if (evt != null)
                {
                    if ((evt.Button == MouseButtons.Left || evt.Button == MouseButtons.Right)
                        && sender != null
                        && sender.GetType().IsSubclassOf(ULTRA_GRID))
                    {
                        int rowTgt = -1;
                        int colTgt = -1;
                        string path = DEFAULT_RETURN;

                        // Reports the grid's ActiveCell, not the cell under the pointer. Without
                        // an active cell, the events carry -1, -1 and "-1".
                        object activeCellObj;
                        if (Utilities.GetProperty(sender, null, "ActiveCell", out activeCellObj)
                            && activeCellObj != null)
                        {
                            GetUltraGridCellIndices(activeCellObj, ref rowTgt, ref colTgt);
                            GetUltraGridCellPath(activeCellObj, ref path);
                        }
                        else
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnUltraGridDoubleClick", "ActiveCell");
                        }

                        UInt64 id = Broker.GetObjectId(sender);
                        ThrowEvent(id, "TreeGridCellDoubleClicked", rowTgt, colTgt, path);
                        ThrowEvent(id, "GridCellDoubleClicked", rowTgt, colTgt);

                        lastTimeDblClickSent = DateTime.Now.Ticks;
                    }
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.OnUltraGridDoubleClick: event={0}", e != null ? e.ToString() : "<null>");
                }
            }
            catch (Exception exc)
            {
                ScoutInterop.TraceException(TraceSource.Framework, exc);
            }
        }

        /// <summary>
        ///  Target grid double-click cell for Event translation.
        /// </summary>
        /// <param name="sender">The UG grid object</param>
        /// <param name="e">Object doing the event.</param>
        private void OnUltraGridDoubleClickCell(object sender, object e)
        {
            try
            {
                // Same 100 ms window and shared timestamp as the other double-click handlers.
                if ((DateTime.Now.Ticks - lastTimeDblClickSent) <= 1000 * 1000)
                {
                    return;
                }

                if (sender != null && sender.GetType().IsSubclassOf(ULTRA_GRID))
                {
                    object cellObj;
                    // The cell is read from the Cell property of the event args. If it is missing,
                    // the method returns without raising anything.
                    if (!GetUltraGridEventCell(e, out cellObj))
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnUltraGridDoubleClickCell", "cell from UltraGrid event");
                        return;
                    }

                    int rowTgt = -1;
                    int colTgt = -1;
                    string path = DEFAULT_RETURN;

                    // The variable names are swapped in both places. The row index lands in colTgt
                    // and the column index in rowTgt, and colTgt is passed first below, so
                    // receivers still get row then column.
                    GetUltraGridCellIndices(cellObj, ref colTgt, ref rowTgt);
                    GetUltraGridCellPath(cellObj, ref path);

                    UInt64 id = Broker.GetObjectId(sender);
                    ThrowEvent(id, "TreeGridCellDoubleClicked", colTgt, rowTgt, path);
                    ThrowEvent(id, "GridCellDoubleClicked", colTgt, rowTgt);

                    lastTimeDblClickSent = DateTime.Now.Ticks;
                }
            }
            catch (Exception exc)
            {
                ScoutInterop.TraceException(TraceSource.Framework, exc);
            }
        }

        /// <summary>
        /// Target grid editor double-click for Event translation.
        /// </summary>
        /// <param name="sender">The UG grid object</param>
        /// <param name="e">Event Arguments</param>
        private void OnUltraGridEditorDoubleClick(object sender, EventArgs e)
        {
            try
            {
                if ((DateTime.Now.Ticks - lastTimeDblClickSent) <= 1000 * 1000)
                {
                    return;
                }

                // Only the sender's direct parent is checked. This differs from
                // OnUltraGridEditorClick, which walks every ancestor.
                var ctrl = sender as Control;
                if (ctrl != null)
                {
                    if (ctrl.Parent != null && ctrl.Parent.GetType().IsSubclassOf(ULTRA_GRID))
                    {
                        // Sender is replaced by the grid, so the ActiveCell read and the broker id
                        // both refer to the grid.
                        sender = ctrl.Parent;
                        int rowTgt = -1;
                        int colTgt = -1;
                        string path = DEFAULT_RETURN;

                        object activeCellObj;
                        if (Utilities.GetProperty(sender, null, "ActiveCell", out activeCellObj)
                            && activeCellObj != null)
                        {
                            GetUltraGridCellIndices(activeCellObj, ref rowTgt, ref colTgt);
                            GetUltraGridCellPath(activeCellObj, ref path);
                        }
                        else
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "OnUltraGridEditorDoubleClick", "ActiveCell");
                        }

                        UInt64 id = Broker.GetObjectId(sender);
                        ThrowEvent(id, "TreeGridCellDoubleClicked", rowTgt, colTgt, path);
                        ThrowEvent(id, "GridCellDoubleClicked", rowTgt, colTgt);

                        lastTimeDblClickSent = DateTime.Now.Ticks;
                    }
                    else
                    {
                        // A double-click on a control whose direct parent is not a grid is only
                        // traced at verbose level.
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.OnUltraGridEditorDoubleClick: event source={0} but parent={1}",
                            ctrl, ctrl.Parent != null ? ctrl.Parent.ToString() : "<null>");
                    }
                }
            }
            catch (Exception exc)
            {
                ScoutInterop.TraceException(TraceSource.Framework, exc);
            }
        }

        #endregion Event Handling

        /// <summary>
        /// Only resolves the id through the broker and does not check the object's type. An id the
        /// broker cannot resolve throws ArgumentNullException("o"), so the public methods throw in
        /// that case rather than returning their sentinels.
        /// </summary>
        private object VerifyUltraGrid(ObjectUri o, string methodName)
        {
            object objOut = Broker.GetObjectFromId(o.Id);
            if (objOut == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, methodName, ULTRA_GRID);
                throw new ArgumentNullException("o");
            }
            return objOut;
        }

        /// <summary>
        /// Resolves a cell from the band at the path, the row index within that band's Rows and the
        /// column index within the row's Cells.All. The row is returned as well so that callers can
        /// scroll to it.
        /// </summary>
        private object GetUltraGridCell(object ultraGrid, string path, int row, int column, out object rowObj)
        {
            rowObj = null;
            object bandObj = GetBand(ultraGrid, path);
            if (bandObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.GetUltraGridCell: failed to get 'Band' for Path <{0}>", path);
                return null;
            }

            object rowsObj;
            if (!Utilities.GetProperty(bandObj, null, "Rows", out rowsObj)
                || rowsObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "GetUltraGridCell", "'Rows'");
                return null;
            }

            var rowsColl = rowsObj as ICollection;
            if (rowsColl == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.GetUltraGridCell: Rows Collection is null");
                return null;
            }

            // The rows are copied into an array because ICollection offers no indexer.
            var rows = new object[rowsColl.Count];
            rowsColl.CopyTo(rows, 0);
            // A row index outside 0..Count-1 throws IndexOutOfRangeException here instead of
            // returning null.
            rowObj = rows[row];

            if (rowObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.GetUltraGridCell: Row is null");
                return null;
            }

            object cellObj;
            if (!Utilities.GetProperty(rowObj, null, "Cells", out cellObj)
                || cellObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "GetUltraGridCell", "'Cells'");
                return null;
            }

            object allObj;
            if (!Utilities.GetProperty(cellObj, null, "All", out allObj)
                || allObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "GetUltraGridCell", "'All'");
                return null;
            }

            // Cells.All must be an object array. Any other result is traced and gives null.
            var cells = allObj as object[];
            if (cells == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.GetUltraGridCell: Cells array is null");
                return null;
            }

            // A column index outside the cell array throws IndexOutOfRangeException rather than
            // returning null.
            return cells[column];
        }

        /// <summary>
        /// Finds the cell type by name in the loaded assembly whose full name equals that of the
        /// assembly declaring the given grid type.
        /// </summary>
        private static Type GetUltraGridCellType(Type ultraGridType)
        {
            var moduleName = ultraGridType.Assembly.FullName;

            Assembly ultraGridModule = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(i => i.GetName().FullName.Equals(moduleName));
            if (ultraGridModule == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "InfragisticsHelper.GetUltraGridCellType: Failed to get Module " + moduleName + " from the current domain.");
                return null;
            }

            // Assembly.GetType returns null when the name is not found. Callers treat null as
            // failure.
            var cellType = ultraGridModule.GetType(GRID_CELL);
            if (cellType == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "InfragisticsHelper.GetUltraGridCellType: Failed to find Type Infragistics.Win.UltraWinGrid.UltraGridCell in Module "
                    + moduleName + ".");
            }
            return cellType;
        }

        /// <summary>
        /// Reads DisplayLayout.Override, which holds the cell and row selection modes. Returns
        /// false, with overrideObj null, when either step fails.
        /// </summary>
        private bool GetUltraGridLayoutOverride(object ultraGrid, out object overrideObj)
        {
            object layoutObj;
            if (!Utilities.GetProperty(ultraGrid, null, "DisplayLayout", out layoutObj)
                || layoutObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridLayoutOverride", "'DisplayLayout'");
                overrideObj = null;
                return false;
            }

            if (!Utilities.GetProperty(layoutObj, null, "Override", out overrideObj)
                || overrideObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridLayoutOverride", "'Override'");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the grid's Selected.Cells.All as an object array, or false when any step is
        /// missing. A non-array All throws InvalidCastException at the cast.
        /// </summary>
        private bool GetUltraGridSelectedCells(object ultraGrid, out object[] selectedCells)
        {
            object selectedObj;
            if (!Utilities.GetProperty(ultraGrid, null, "Selected", out selectedObj)
                || selectedObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridSelectedCells", "'Selected'");
                selectedCells = null;
                return false;
            }

            object cellsObj;
            if (!Utilities.GetProperty(selectedObj, null, "Cells", out cellsObj)
                || cellsObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridSelectedCells", "'Cells'");
                selectedCells = null;
                return false;
            }

            object allObj;
            if (!Utilities.GetProperty(cellsObj, null, "All", out allObj)
                || allObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridSelectedCells", "'All'");
                selectedCells = null;
                return false;
            }

            selectedCells = (object[])allObj;
            return true;
        }

        /// <summary>
        /// Reads Column.Index from a cell. On failure colIndex keeps whatever value the caller
        /// passed in.
        /// </summary>
        private bool GetUltraGridCellColumnIndex(object ultraGridCell, ref int colIndex)
        {
            object columnObj;
            if (!Utilities.GetProperty(ultraGridCell, null, "Column", out columnObj)
                || columnObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridCellColumnIndex", "'Column'");
                return false;
            }

            object indexObj;
            if (!Utilities.GetProperty(columnObj, null, "Index", out indexObj)
                || indexObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridCellColumnIndex", "'Index'");
                return false;
            }

            colIndex = (int)indexObj;
            return true;
        }

        /// <summary>
        /// Reads Row.Index from a cell, leaving rowIndex unchanged when either read fails.
        /// </summary>
        private bool GetUltraGridCellRowIndex(object ultraGridCell, ref int rowIndex)
        {
            object rowObj;
            if (!Utilities.GetProperty(ultraGridCell, null, "Row", out rowObj)
                || rowObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridCellRowIndex", "'Row'");
                return false;
            }

            object indexObj;
            if (!Utilities.GetProperty(rowObj, null, "Index", out indexObj)
                || indexObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridCellRowIndex", "'Index'");
                return false;
            }

            rowIndex = (int)indexObj;
            return true;
        }

        /// <summary>
        /// Each half runs on its own. If one fails, that reference keeps its earlier value, usually
        /// -1, while the other can still be filled.
        /// </summary>
        private void GetUltraGridCellIndices(object ultraGridCell, ref int row, ref int col)
        {
            if (!GetUltraGridCellRowIndex(ultraGridCell, ref row))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridCellIndices", "row index for cell");
            }

            if (!GetUltraGridCellColumnIndex(ultraGridCell, ref col))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridCellIndices", "column index for cell");
            }
        }

        /// <summary>
        /// Same walk as GetUltraGridSelectedCells, but through Selected.Rows.All.
        /// </summary>
        private bool GetUltraGridSelectedRows(object ultraGrid, out object[] selectedRows)
        {
            object selectedObj;
            if (!Utilities.GetProperty(ultraGrid, null, "Selected", out selectedObj)
                || selectedObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridSelectedRows", "'Selected'");
                selectedRows = null;
                return false;
            }

            object rowsObj;
            if (!Utilities.GetProperty(selectedObj, null, "Rows", out rowsObj)
                || rowsObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridSelectedRows", "'Rows'");
                selectedRows = null;
                return false;
            }

            object allObj;
            if (!Utilities.GetProperty(rowsObj, null, "All", out allObj)
                || allObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridSelectedRows", "'All'");
                selectedRows = null;
                return false;
            }

            selectedRows = (object[])allObj;
            return true;
        }

        /// <summary>
        /// Reads the Cell property of an event args object, as used by the DoubleClickCell handler.
        /// </summary>
        private bool GetUltraGridEventCell(object ultraGridEvent, out object eventCell)
        {
            if (!Utilities.GetProperty(ultraGridEvent, null, "Cell", out eventCell)
                || eventCell == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridEventCell", "'Cell'");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads DisplayLayout.UIElement, the grid's root element that hit testing starts from.
        /// </summary>
        private bool GetUltraGridUiElement(object ultraGrid, out object gridUiElementObj)
        {
            object layoutObj;
            if (!Utilities.GetProperty(ultraGrid, null, "DisplayLayout", out layoutObj)
                || layoutObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridUiElement", "'DisplayLayout'");
                gridUiElementObj = null;
                return false;
            }

            if (!Utilities.GetProperty(layoutObj, null, "UIElement", out gridUiElementObj)
                || gridUiElementObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridUiElement", "'UIElement'");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hit-tests a point in grid client coordinates. ElementFromPoint(Point) finds the UI
        /// element, and GetContext(Type) with the cell type asks it for the owning cell. A point
        /// with no cell gives false.
        /// </summary>
        private bool GetUltraGridCellFromPoint(object ultraGrid, Point pt, out object ultraGridCell)
        {
            object gridElementObj;
            if (!GetUltraGridUiElement(ultraGrid, out gridElementObj)
                || gridElementObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridCellFromPoint", "DisplayLayout.UIElement");
                ultraGridCell = null;
                return false;
            }

            object targetElementObj;
            // The Point overload is picked explicitly by its parameter types.
            if (!Utilities.InvokeOverloadedMethod(gridElementObj, new object[] { pt }, "ElementFromPoint", new Type[] { typeof(Point) }, out targetElementObj)
                || targetElementObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.GetUltraGridCellFromPoint: 'ElementFromPoint' failed");
                ultraGridCell = null;
                return false;
            }

            Type cellType = GetUltraGridCellType(ultraGrid.GetType());
            if (cellType == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.GetUltraGridCellFromPoint: 'GetUltraGridCellType' failed");
                ultraGridCell = null;
                return false;
            }

            // GetContext receives the cell Type object, so it returns the cell object that owns
            // the element, or null.
            if (!Utilities.InvokeOverloadedMethod(targetElementObj, new object[] { cellType }, "GetContext", new Type[] { typeof(Type) }, out ultraGridCell)
                || ultraGridCell == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.GetUltraGridCellFromPoint: 'GetContext' failed");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the path of the cell's row with BuildReversePath. When Row cannot be read, path
        /// keeps the caller's value, usually "-1".
        /// </summary>
        private void GetUltraGridCellPath(object ultraGridCell, ref string path)
        {
            object rowObj;
            if (Utilities.GetProperty(ultraGridCell, null, "Row", out rowObj)
                && rowObj != null)
            {
                path = BuildReversePath(rowObj);
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetUltraGridCellPath", "'Row'");
            }
        }

        /// <summary>
        /// Returns the selected row only when exactly one row is selected. Zero or several selected
        /// rows give null, which callers turn into -1 or "-1".
        /// </summary>
        private object GetSelectedRowInternal(object ultraGrid)
        {
            object[] selectedRows;
            if (!GetUltraGridSelectedRows(ultraGrid, out selectedRows)
                || selectedRows == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetSelectedRowInternal", "'GetUltraGridSelectedRows'");
                return null;
            }

            if (selectedRows.Length == 0)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.GetSelectedRowInternal: There is no selected row");
                return null;
            }

            if (selectedRows.Length != 1)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.GetSelectedRowInternal: Multiple selected rows are not supported");
                return null;
            }

            return selectedRows[0];
        }

        /// <summary>
        /// Returns the columns in a Ultragrid.
        /// </summary>
        /// <param name="ultraGrid">The UG grid object</param>
        /// <param name="path">Band // Row / Band etc.</param>
        /// <returns></returns>
        private object GetColumnsInternal(object ultraGrid, string path)
        {
            // With an empty path GetBand returns the grid itself. With a path it returns a child
            // band object from a row's ChildBands.
            object bandObj = GetBand(ultraGrid, path);
            if (bandObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.GetColumnsInternal: failed to get 'Band' for Path <{0}>", path);
                return null;
            }

            // The grid has no Band of its own here, so its top-level Rows collection is read first
            // and that collection's Band supplies the columns.
            if (string.IsNullOrEmpty(path))
            {
                if (!Utilities.GetProperty(bandObj, null, "Rows", out bandObj)
                    || bandObj == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetColumnsInternal", "'Rows'");
                    return null;
                }
            }

            object columnInfo;
            // For a path, the child band object's own Band property is read directly to reach the
            // column definitions.
            if (!Utilities.GetProperty(bandObj, null, "Band", out columnInfo)
                || columnInfo == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetColumnsInternal", "Band for Columns");
                return null;
            }

            object columnObj;
            if (!Utilities.GetProperty(columnInfo, null, "Columns", out columnObj)
                || columnObj == null)
            {
                // A missing Columns is traced but not returned early. columnObj is null and the
                // method returns null anyway.
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetColumnsInternal", "'Columns'");
            }

            return columnObj;
        }

        /// <summary>
        /// Returns Columns.Count of the band located by the path, or -1 when the columns or Count
        /// cannot be read.
        /// </summary>
        private int GetColumnCountInternal(object ultraGrid, string path)
        {
            object columnsObj = GetColumnsInternal(ultraGrid, path);
            if (columnsObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetColumnCountInternal", "'columnsObj'");
                return -1;
            }

            object countObj;
            if (!Utilities.GetProperty(columnsObj, null, "Count", out countObj)
                || countObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetColumnCountInternal", "'Count'");
                return -1;
            }

            int columnCount = (int)countObj;
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraWinGridTranslator.GetColumnCountInternal: {0}", columnCount);

            return columnCount;
        }

        /// <summary>
        /// Returns Rows.Count of the object located by the path. For an empty path that is the
        /// grid's top-level rows, not every row in every band.
        /// </summary>
        private int GetRowCountInternal(object ultraGrid, string path)
        {
            object bandObj = GetBand(ultraGrid, path);
            if (bandObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.GetRowCountInternal: failed to get 'Band' for Path <{0}>", path);
                return -1;
            }

            object rowsObj;
            if (!Utilities.GetProperty(bandObj, null, "Rows", out rowsObj)
                || rowsObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetRowCountInternal", "'Rows'");
                return -1;
            }

            object countObj;
            if (!Utilities.GetProperty(rowsObj, null, "Count", out countObj)
                || countObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetRowCountInternal", "'Count'");
                return -1;
            }

            int rowCount = (int)countObj;
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraWinGridTranslator.GetRowCountInternal: {0}", rowCount);

            return rowCount;
        }

        /// <summary>
        /// Walks Columns.GetItem(columnId), then Header, then Caption. Any missing step gives "-1".
        /// </summary>
        private string GetColumnHeaderInternal(object ultraGrid, string path, int columnId)
        {
            object columnsObj = GetColumnsInternal(ultraGrid, path);
            if (columnsObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetColumnHeaderInternal", "'columnsObj'");
                return DEFAULT_RETURN;
            }

            object columnObj;
            object[] getItemArgs = { Convert.ToInt32(columnId) };
            if (!Utilities.InvokeMethod(columnsObj, getItemArgs, "GetItem", out columnObj)
                || columnObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetColumnHeaderInternal", "GetItem");
                return DEFAULT_RETURN;
            }

            object headerObj;
            if (!Utilities.GetProperty(columnObj, null, "Header", out headerObj)
                || headerObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetColumnHeaderInternal", "Header");
                return DEFAULT_RETURN;
            }

            object captionObj;
            if (!Utilities.GetProperty(headerObj, null, "Caption", out captionObj)
                || captionObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetColumnHeaderInternal", "Header.Caption");
                return DEFAULT_RETURN;
            }

            // The cast requires Caption to be a string. A non-string caption throws
            // InvalidCastException.
            return (string)captionObj;
        }

        /// <summary>
        /// Linear scan over the captions using exact, case-sensitive string.Equals, returning the
        /// first match. For example, captions ["Id", "Name"] searched for "Name" give 1. Each step
        /// fetches the columns again through reflection.
        /// </summary>
        private int GetColumnByColumnNameInternal(object ultraGrid, string path, string columnName)
        {
            int columnCount = GetColumnCountInternal(ultraGrid, path);
            if (columnCount == -1)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetColumnCountInternal", "column count");
                return -1;
            }

            for (int i = 0; i < columnCount; i++)
            {
                string headerString = GetColumnHeaderInternal(ultraGrid, path, i);
                if (string.Equals(headerString, columnName))
                {
                    return i;
                }
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.GetColumnByColumnNameInternal: did not find <{0}> at path: <{1}>", columnName, path);
            return -1;
        }

        /// <summary>
        /// Finds the cell, focuses the grid, gets the cell's UI element rectangle, converts it to
        /// screen coordinates, moves the cursor to its centre and sends real mouse input.
        /// </summary>
        private void ClickCellInternal(object ultraGrid, TranslatorClick click, string path, int row, int column)
        {
            object rowObj;
            object cellObj = GetUltraGridCell(ultraGrid, path, row, column, out rowObj);
            if (cellObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "ClickCellInternal", "Cell");
                return;
            }

            var uiObj = ultraGrid as Control;
            // The as-cast gives null for a grid that is not a Control, and Focus then throws
            // NullReferenceException.
            uiObj.Focus();

            object cellUiObj;
            Type[] typeArgs = new Type[0];
            // The zero-length Type array selects the parameterless GetUIElement overload. A null
            // result leads to one scroll and a retry below.
            if (!Utilities.InvokeOverloadedMethod(cellObj, null, "GetUIElement", typeArgs, out cellUiObj)
                || cellUiObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "ClickCellInternal", "UIElement pass 1");
            }

            if (cellUiObj == null)
            {
                // Attempt 2: Scroll the cell into view and then grab the UIElement
                ScrollCellToVisibleRegion(ultraGrid, rowObj, cellObj);
                if (!Utilities.InvokeOverloadedMethod(cellObj, null, "GetUIElement", typeArgs, out cellUiObj)
                    || cellUiObj == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "ClickCellInternal", "UIElement pass 2");
                    return;
                }
            }

            object rectObj;
            if (!Utilities.GetProperty(cellUiObj, null, "Rect", out rectObj)
                || rectObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "ClickCellInternal", "UIElement.Rect");
                return;
            }

            //determine the coordinates of the cell
            Rectangle bounds = (Rectangle)rectObj;
            // Rect is in grid client coordinates, and PointToScreen turns its corner into screen
            // coordinates. For example, a Rect of (10, 20, 100, 18) with the client origin at
            // screen (300, 400) gives (310, 420).
            Point pt = uiObj.PointToScreen(new Point(bounds.X, bounds.Y));

            //Calculate the center of the cell
            Point center = new Point(pt.X + (bounds.Width / 2), pt.Y + (bounds.Height / 2));

            //Set the position of the Cursor (Mouse) to the cell's center
            Cursor.Position = center;

            //Send the Mouse input
            Utilities.MouseSimulator.ClickLeftMouseButton();

            // A left click has already been sent for every kind of click. DoubleClick adds a
            // second left click, RightClick follows the left click with one right click, and
            // MultiRightClick with two.
            switch (click)
            {
                case TranslatorClick.Click:
                    // Already clicked above - everything is fine
                    break;

                case TranslatorClick.DoubleClick:
                    Thread.Sleep(CLICK_DELAY);
                    Utilities.MouseSimulator.ClickLeftMouseButton();
                    break;

                case TranslatorClick.RightClick:
                    Utilities.MouseSimulator.ClickRightMouseButton();
                    break;

                case TranslatorClick.MultiRightClick:
                    Utilities.MouseSimulator.ClickRightMouseButton();
                    Thread.Sleep(CLICK_DELAY);
                    Utilities.MouseSimulator.ClickRightMouseButton();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Makes the row the first visible row of the active row scroll region, then asks that
        /// region to scroll the cell into view within the active column scroll region. Failures are
        /// only traced.
        /// </summary>
        private void ScrollCellToVisibleRegion(object ultraGrid, object rowObj, object cellObj)
        {
            object scrollRegion;
            if (!Utilities.GetProperty(ultraGrid, null, "ActiveRowScrollRegion", out scrollRegion)
                || scrollRegion == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "ScrollCellToVisibleRegion", "ActiveRowScrollRegion");
                return;
            }

            object scrollColumnRegion;
            if (!Utilities.GetProperty(ultraGrid, null, "ActiveColScrollRegion", out scrollColumnRegion)
                || scrollColumnRegion == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "ScrollCellToVisibleRegion", "ActiveColScrollRegion");
                return;
            }

            // Scroll the row to display the cell
            if (!Utilities.SetProperty(scrollRegion, rowObj, null, "FirstRow"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.ScrollCellToVisibleRegion: Failed to set 'FirstRow'");
            }

            // Scroll the cell to display the cell
            Type[] typeArgs = { cellObj.GetType(), scrollColumnRegion.GetType() };
            object[] paramArgs = { cellObj, scrollColumnRegion };
            object result;
            if (!Utilities.InvokeOverloadedMethod(scrollRegion, paramArgs, "ScrollCellIntoView", typeArgs, out result))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "ScrollCellToVisibleRegion", "ScrollCellIntoView");
            }
        }

        /// <summary>
        /// An empty or null path means the grid itself. Otherwise the first segment's row index
        /// picks a top-level grid row, and the remaining segments, or the first segment's band key
        /// when there are no others, pick child bands from there.
        /// </summary>
        private object GetBand(object ultraGrid, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return ultraGrid;
            }

            object[] rows = GetBandRows(ultraGrid);
            if (rows == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "GetBand", "'Grid.Rows'");
                return null;
            }

            string band;
            int row;
            // For example, "Top/5//Sub/2" splits into ["Top/5", "Sub/2"]. A path without "//"
            // gives a single segment.
            var pathSegments = path.Split(new string[] { PATH_SEPARATOR }, StringSplitOptions.None);
            if (!GetParsedBandRow(pathSegments[0], out band, out row))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.GetBand: Failed to parse pathSegments[0], Path: <{0}>", path);
                return null;
            }

            // Checks the first row index against the grid's top-level rows, so for example row 5
            // needs at least six rows.
            if (row < 0 || row >= rows.Length)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.GetBand: Row out of range");
                return null;
            }

            // With more segments, the first segment's band key is not used. Row 5 is passed on,
            // and the next segment's key is looked up among that row's child bands.
            if (pathSegments.Length > 1)
            {
                return GetChildBand(rows[row], pathSegments.Skip(1).ToArray());
            }

            // With a single segment such as "Sub/5", the key "Sub" is looked up among the child
            // bands of top-level row 5.
            var bandObj = GetRowBand(rows[row], band);
            if (bandObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.GetBand: Failed to find target ChildBand: {0}", band);
                return null;
            }

            return bandObj;
        }

        /// <summary>
        /// Looks up the first segment's band key among the child bands of rowObj. When more
        /// segments follow, it takes the row with that segment's index in the found band and
        /// recurses with the rest.
        /// </summary>
        private object GetChildBand(object rowObj, string[] pathSegments)
        {
            if (pathSegments.Length == 0)
            {
                // Callers always pass at least one segment. An empty array throws instead of
                // returning a band.
                throw new ArgumentNullException("GetChildBand: pathSegments.Length == 0");
            }

            int row;
            string band;
            if (!GetParsedBandRow(pathSegments[0], out band, out row))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.GetChildBand: Failed to parse Path Segment");
                return null;
            }

            var bandObj = GetRowBand(rowObj, band);
            if (bandObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.GetChildBand: Failed to find target ChildBand: {0}", band);
                return null;
            }

            // For the last segment only the band matters. Its row number is parsed but not used,
            // and the caller's row argument chooses the row within the band.
            if (pathSegments.Length == 1)
            {
                return bandObj;
            }

            object[] rows = GetBandRows(bandObj);
            if (rows == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "GetChildBand", "'Grid.Rows'");
                return null;
            }

            // The range check applies only to segments with more segments after them, because only
            // their row index is used.
            if (row < 0 || row >= rows.Length)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.GetChildBand: Row out of range");
                return null;
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraWinGridTranslator.GetChildBand: Recursing");
            // For example, ["Mid/1", "Leaf/0"] finds band "Mid" under the current row, takes its
            // row 1 and recurses with ["Leaf/0"], which returns band "Leaf" under that row.
            return GetChildBand(rows[row], pathSegments.Skip(1).ToArray());
        }

        /// <summary>
        /// Copies a band's Rows into an array for indexed access. Returns null when Rows is missing
        /// or is not an ICollection.
        /// </summary>
        private object[] GetBandRows(object bandObj)
        {
            object rowsObj;
            if (!Utilities.GetProperty(bandObj, null, "Rows", out rowsObj)
                || rowsObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, LOG_MESSAGE, "GetBandRows", "'Rows'");
                return null;
            }

            var rowsColl = rowsObj as ICollection;
            if (rowsColl == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.GetBandRows: Rows Collection is null");
                return null;
            }

            var rows = new object[rowsColl.Count];
            rowsColl.CopyTo(rows, 0);
            return rows;
        }

        /// <summary>
        /// Finds the child band whose Key equals bandKey, taking the first match in collection
        /// order. Bands with no key are skipped.
        /// </summary>
        private object GetRowBand(object rowObj, string bandKey)
        {
            object bandsObj;
            if (!Utilities.GetProperty(rowObj, null, "ChildBands", out bandsObj)
                || bandsObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetRowBand", "'ChildBands'");
                return null;
            }

            var bandsColl = bandsObj as ICollection;
            if (bandsColl == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.GetRowBand: ChildBands Collection is null");
                return null;
            }

            // The copied array gives indexed access to the band at the position where the loop
            // below stopped.
            var bands = new object[bandsColl.Count];
            bandsColl.CopyTo(bands, 0);
            bool foundIt = false;
            int i = -1;
            foreach (var bandObj in bandsColl)
            {
                i++;

                object keyObj;
                if (!Utilities.GetProperty(bandObj, null, "Key", out keyObj)
                    || keyObj == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.GetRowBand: Failed to get 'ChildBand[{0}].Key'", i);
                    continue;
                }

                string keyStr = (string)keyObj;
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraWinGridTranslator.GetRowBand: 'ChildBand[{0}].Key': {1}, Target Key: {2}", i, keyStr, bandKey);

                // String.CompareTo compares culture-sensitively, and a result of 0 counts as a
                // match. A Key value that is not a string throws InvalidCastException at the cast
                // just above.
                if (keyStr.CompareTo(bandKey) == 0)
                {
                    foundIt = true;
                    break;
                }
            }

            if (!foundIt)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.GetRowBand: Failed to find target ChildBand");
                return null;
            }

            // i is the position reached by the loop, which matches the same position in the array
            // copied from the same collection.
            return bands[i];
        }

        /// <summary>
        /// Parses one segment into its band key and row index, leaving band empty and row -1 until
        /// both succeed. For example, "Sub/2" gives ("Sub", 2), while "Sub/x" and "Sub" fail.
        /// </summary>
        private bool GetParsedBandRow(string pathSegment, out string band, out int row)
        {
            band = string.Empty;
            row = -1;
            var parsedPath = pathSegment.Split(new char[] { BAND_ROW_SEPARATOR });

            if (parsedPath.Length != 2)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "GetParsedBandRow: parsedPath.Length != 2");
                return false;
            }

            band = parsedPath[0];
            // A negative number such as "Sub/-1" parses here. It is rejected later by the range
            // checks in GetBand and GetChildBand.
            if (!int.TryParse(parsedPath[1], out row))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinGridTranslator.GetParsedBandRow: Failed to parse 'Row'");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the path from a row up through its ParentRow chain. For example, row 2 of band
        /// "Sub" under row 5 of band "Top" gives "Top/5//Sub/2". Errors before the walk give an
        /// empty string; errors during the walk give "-1".
        /// </summary>
        private string BuildReversePath(object rowObj)
        {
            string path = string.Empty;

            object indexObj;
            if (!Utilities.GetProperty(rowObj, null, "Index", out indexObj)
                || indexObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "BuildReversePath", "'Row.Index'");
                return path;
            }

            object rowBandObj;
            if (!Utilities.GetProperty(rowObj, null, "Band", out rowBandObj)
                || rowBandObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "BuildReversePath", "Band");
                return path;
            }

            object bandKeyObj;
            if (!Utilities.GetProperty(rowBandObj, null, "Key", out bandKeyObj)
                || bandKeyObj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "BuildReversePath", "Band.Key");
                return path;
            }

            string bandAbbr = (string)bandKeyObj;

            // a row of the top band has an empty path
            object parentRowObj;
            // A row with no ParentRow is in the top band, and its path is empty. This matches
            // GetBand, which treats an empty path as the grid itself.
            if (!Utilities.GetProperty(rowObj, null, "ParentRow", out parentRowObj)
                || parentRowObj == null)
            {
                return path;
            }

            // The row's own segment is written with a leading separator, for example "//Sub/2".
            // Each ancestor is then put in front of it.
            path = string.Format("{0}{1}{2}{3}", PATH_SEPARATOR, bandAbbr, BAND_ROW_SEPARATOR, (int)indexObj);

            // Each pass reads the current ancestor's band key and Index and then moves to its
            // ParentRow. The variables rowBandObj, bandKeyObj and indexObj are reused for the
            // ancestor.
            while (!ReferenceEquals(parentRowObj, null))
            {
                if (!Utilities.GetProperty(parentRowObj, null, "Band", out rowBandObj)
                    || rowBandObj == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "BuildReversePath", "Band");
                    return DEFAULT_RETURN;
                }

                if (!Utilities.GetProperty(rowBandObj, null, "Key", out bandKeyObj)
                    || bandKeyObj == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "BuildReversePath", "Band.Key");
                    return DEFAULT_RETURN;
                }

                bandAbbr = (string)bandKeyObj;

                if (!Utilities.GetProperty(parentRowObj, null, "Index", out indexObj)
                    || indexObj == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "UltraWinGridTranslator.BuildReversePath: Failed to get 'Index' for ParentRow, Path: <{0}>", path);
                    return DEFAULT_RETURN;
                }

                if (!Utilities.GetProperty(parentRowObj, null, "ParentRow", out parentRowObj)
                    || parentRowObj == null)
                {
                    // The topmost ancestor gets no leading separator. With ancestors "Top/5" and
                    // "Mid/1", the result becomes "Top/5//Mid/1//Leaf/0".
                    path = string.Format("{0}{1}{2}", bandAbbr, BAND_ROW_SEPARATOR, (int)indexObj) + path;
                    break;
                }

                // Ancestors in the middle of the chain are put in front with a leading separator,
                // and the walk continues upward.
                path = string.Format("{0}{1}{2}{3}", PATH_SEPARATOR, bandAbbr, BAND_ROW_SEPARATOR, (int)indexObj) + path;
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraWinGridTranslator.BuildReversePath: <{0}>", path);
            return path;
        }

        #endregion PRIVATE Methods
    }
}
