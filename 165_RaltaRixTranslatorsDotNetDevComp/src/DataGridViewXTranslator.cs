/*
 * Adapts a DevComponents DataGridViewX grid to the IVirtualGrid interface so callers can read and
 * drive the grid through broker object ids. Each public grid method first resolves its ObjectUri
 * through the broker. It then reads or writes standard DataGridView properties by name through
 * Utilities, checks row and column bounds against the live RowCount and ColumnCount, and writes a
 * trace message and returns -1 or an empty string instead of throwing when a lookup fails.
 * SubscribeToEvents hooks three grid events by reflection, and the handlers forward cell
 * coordinates to ThrowEvent. UnSubscribeToEvents removes the same handlers, which works because it
 * rebuilds equal delegates.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using Torrovio;
using Torrovio.Interop;
using RaltaRix.Virtual.Interfaces;
using Translators.DotNet.Common;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;

namespace RaltaRix.Translators.DotNet.DevComponents
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	/// <summary>
	/// Translator for exactly one control type, identified by its full type name, which exposes the
	/// grid as an IVirtualGrid and forwards cell click, double-click and current-cell changes as
	/// virtual events.
	/// </summary>
	public class DataGridViewXTranslator : BaseControlTranslator,  IVirtualGrid
	{
		#region Constructor
        /// <summary>
        /// Holds no state of its own; the broker and invoke service are kept by the base
        /// translator, and Broker is later used to map ids to grid objects and back.
        /// </summary>
        public DataGridViewXTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) // let base do the rest
        {
        }
		#endregion
		
		#region Private constants
        /// <summary>
        /// Prefix used in the Supports trace message.
        /// </summary>
        private const string TRANSLATOR = "DataGridViewXTranslator";
        /// <summary>
        /// Full type name compared against GetType().ToString(); the comparison is by string, so no
        /// reference to the control's own type is required.
        /// </summary>
        private const string DATAGRIDVIEWX = "DevComponents.DotNetBar.Controls.DataGridViewX";
        /// <summary>
        /// Format for failure traces: {0} is the operation label and {1} names the thing that could
        /// not be read or set.
        /// </summary>
        private const string FAILED_TO_GET_LOG_MESSAGE = "DataGridViewXTranslator.{0}: Failed to get {1}";
        #endregion

        #region Supports
        /// <summary>
        /// Returns true only when the object's runtime type name equals DATAGRIDVIEWX exactly, so a
        /// subclass of that control, which has a different full name, is not supported.
        /// </summary>
        override public bool Supports(object o)
        {
            // A null object is traced and rejected instead of throwing on GetType.
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(30), "DataGridViewXTranslator.Supports: o is null");
                return false;
            }
            // On a match the trace records both the type and the module it was loaded from.
            if (o.GetType().ToString().Equals(DATAGRIDVIEWX))
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(30), String.Format("{0}.Supports: {1} in {2}", TRANSLATOR, o.GetType(), o.GetType().Module.Name));
                return true;
            }
            // Not a supported class
            return false;
        }
        #endregion

        #region Virtual Interface / Target
        /// <summary>
        /// Returns the assembly-qualified name of the virtual interface this translator implements,
        /// or an empty string for any object Supports rejects.
        /// </summary>
        override public string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Virtual.Interfaces.IVirtualGrid,RaltaRix.Virtual.Interfaces";
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the assembly-qualified name of the virtual target type for supported objects,
        /// and an empty string otherwise.
        /// </summary>
        override public string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualGrid, RaltaRix.Adapters.Virtual";
            return string.Empty;
        }

        #endregion

        #region IVirtualGrid Members

        /// <summary>
        /// Throws ArgumentNullException when the broker has no object for the id; otherwise returns
        /// RowCount, or -1 if it cannot be read.
        /// </summary>
        public int GetRowCount(ref ObjectUri o)
        {
            object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "GetRowCount");

            return GetDataGridViewXRowCount(DataGridViewX);
        }

        /// <summary>
        /// Same pattern as GetRowCount, reading ColumnCount instead, with -1 on failure.
        /// </summary>
        public int GetColumnCount(ref ObjectUri o)
        {
            object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "GetColumnCount");

            return GetDataGridViewXColumnCount(DataGridViewX);
        }

        /// <summary>
        /// Reports a selected row index only when the grid is in a row-selection mode and exactly
        /// one row is selected; every other case is traced and returns -1.
        /// </summary>
        public int GetSelectedRow(ref ObjectUri o)
        {
            object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "GetSelectedRow");

            object SelectionModeObject;
            // Utilities.GetProperty failing and a null result are both treated as failure, so the
            // cast below never receives null.
            if (!Utilities.GetProperty(DataGridViewX, null, "SelectionMode", out SelectionModeObject) || SelectionModeObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "GetSelectionMode", "'SelectionMode'");
                return -1;
            }
            DataGridViewSelectionMode SelectionMode = (DataGridViewSelectionMode)SelectionModeObject;

            // In cell or column selection modes SelectedRows does not describe the user's
            // selection, so those modes go straight to the -1 path.
            if (SelectionMode == DataGridViewSelectionMode.FullRowSelect || SelectionMode == DataGridViewSelectionMode.RowHeaderSelect)
            {
                object SelectedRowsObject;
                if (!Utilities.GetProperty(DataGridViewX, null, "SelectedRows", out SelectedRowsObject) || SelectedRowsObject == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "GetSelectedRows", "'SelectedRows'");
                    return -1;
                }
                DataGridViewSelectedRowCollection SelectedRows = (DataGridViewSelectedRowCollection)SelectedRowsObject;

                // Zero or several selected rows give no single answer; for example two selected
                // rows make Count 2, which is traced and falls through to -1.
                if (SelectedRows.Count == 1)
                    return SelectedRows[0].Index;
                else
                {
                    string message = "Unexpected result: SelectedRows.Count != 1";
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), message);
                }
            }
            else
            {
                string message = "DataGridViewX not in row select mode: " + SelectionMode.ToString();
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), message);
            }
            return -1;
        }

        /// <summary>
        /// Mirror of GetSelectedRow for columns: only FullColumnSelect or ColumnHeaderSelect with
        /// exactly one selected column yields its Index, otherwise -1.
        /// </summary>
        public int GetSelectedColumn(ref ObjectUri o)
        {
            object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "GetSelectedColumn");

            object SelectionModeObject;
            if (!Utilities.GetProperty(DataGridViewX, null, "SelectionMode", out SelectionModeObject) || SelectionModeObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "GetSelectionMode", "'SelectionMode'");
                return -1;
            }
            DataGridViewSelectionMode SelectionMode = (DataGridViewSelectionMode)SelectionModeObject;

            if (SelectionMode == DataGridViewSelectionMode.FullColumnSelect || SelectionMode == DataGridViewSelectionMode.ColumnHeaderSelect)
            {
                object SelectedColumnsObject;
                if (!Utilities.GetProperty(DataGridViewX, null, "SelectedColumns", out SelectedColumnsObject) || SelectedColumnsObject == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "GetSelectedColumns", "'SelectedColumns'");
                    return -1;
                }
                DataGridViewSelectedColumnCollection SelectedColumns = (DataGridViewSelectedColumnCollection)SelectedColumnsObject;

                if (SelectedColumns.Count == 1)
                    return SelectedColumns[0].Index;
                else
                {
                    string message = "Unexpected result: SelectedColumns.Count != 1";
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), message);
                }
            }
            else
            {
                string message = "DataGridViewX not in column select mode: " + SelectionMode.ToString();
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), message);
            }
            return -1;
        }

        /// <summary>
        /// Returns the cell's Value as text, an empty string when the value is null or unreadable,
        /// and an empty string after tracing when the coordinates are out of range.
        /// </summary>
        public string GetCellValue(ref ObjectUri o, int row, int column)
		{
			object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "GetCellValue");
            // The broker object is cast directly, so an object that is not a DataGridView raises
            // InvalidCastException here rather than a trace.
            DataGridView DataGridView = (DataGridView)DataGridViewX;

            // If either count cannot be read it is -1, which makes every index fail the bounds
            // test below and take the out-of-bounds path.
            int TotalRowCount = GetDataGridViewXRowCount(DataGridViewX);
            int TotalColumnCount = GetDataGridViewXColumnCount(DataGridViewX);
			// Both indexes are zero-based and exclusive of the count; with RowCount 5 and
			// ColumnCount 4, row 3 column 3 passes while column 4 fails because 4 < 4 is false.
			if (row >= 0 && row < TotalRowCount && column >= 0 && column < TotalColumnCount)
			{
                object value;
                // The DataGridView indexer takes the column first and the row second, the reverse
                // of this method's parameter order.
                if (!Utilities.GetProperty(DataGridView[column, row], null, "Value", out value) || value == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "GetValue", "'Value'");
                    return string.Empty;
                }
				return value.ToString();
            }
            else
            {
                string message = String.Format("Row or Column is out of bounds. Row: {0}, Column: {1}", row, column);
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), message);
            }
            return string.Empty;
		}

        /// <summary>
        /// Returns the column's Name property, not its header text, for a zero-based index; an
        /// out-of-range index is traced and gives an empty string.
        /// </summary>
        public string GetColumnHeader(ref ObjectUri o, int column)
        {
            object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "GetColumnHeader");

            object ColumnsObject;
            if (!Utilities.GetProperty(DataGridViewX, null, "Columns", out ColumnsObject) || ColumnsObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "GetColumns", "'Columns'");
                return string.Empty;
            }
            DataGridViewColumnCollection Columns = (DataGridViewColumnCollection)ColumnsObject;

            if (column >= 0 && column < Columns.Count)
            {
                return Columns[column].Name;
            }
            else
            {
                string message = String.Format("Column is out of bounds. Column: {0}", column);
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), message);
            }

            return string.Empty;
        }
        /// <summary>
        /// Linear scan returning the first column whose Name equals header with a case-sensitive
        /// ordinal comparison; no match, or a null header, returns -1.
        /// </summary>
        public int GetColumnIndexByHeader(ref ObjectUri o, string header)
        {
            object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "GetColumnIndexByHeader");

            object ColumnsObject;
            if (!Utilities.GetProperty(DataGridViewX, null, "Columns", out ColumnsObject) || ColumnsObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "GetColumns", "'Columns'");
                return -1;
            }
            DataGridViewColumnCollection Columns = (DataGridViewColumnCollection)ColumnsObject;

            int ColumnCount = Columns.Count;
            for (int i = 0; i < ColumnCount; i++)
            {
                // Because the scan stops at the first hit, duplicate names resolve to the lowest
                // index.
                if (Columns[i].Name.Equals(header))
                {
                    return i;
                }
            }

            return -1;
        }
        /// <summary>
        /// Writes the string as the cell's new Value after the same bounds check as GetCellValue;
        /// nothing is returned, so failures surface only in the trace.
        /// </summary>
        public void SetCellValue(ref ObjectUri o, int row, int column, string value)
		{
			object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "SetCellValue");
			DataGridView DataGridView = (DataGridView)DataGridViewX;

            int TotalRowCount = GetDataGridViewXRowCount(DataGridViewX);
            int TotalColumnCount = GetDataGridViewXColumnCount(DataGridViewX);

            if (row >= 0 && row < TotalRowCount && column >= 0 && column < TotalColumnCount)
			{
				// The cell is fetched column first, row second, matching the indexer order.
				object Cell = DataGridView[column, row];
                if (!Utilities.SetProperty(Cell, value, null, "Value"))
                {
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "SetValue", "'Value'");
                    return;
                }
            }
            else
            {
                string message = String.Format("Row or Column is out of bounds. Row: {0}, Column: {1}", row, column);
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), message);
            }
		}

        /// <summary>
        /// Performs a simulated left click on the cell through doClickCell after checking bounds; a
        /// failure reason from doClickCell is traced, not thrown.
        /// </summary>
        public void ClickCell(ref ObjectUri o, int row, int column)
        {
            object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "ClickCell");
            DataGridView DataGridView = (DataGridView)DataGridViewX;

            int TotalRowCount = GetDataGridViewXRowCount(DataGridViewX);
            int TotalColumnCount = GetDataGridViewXColumnCount(DataGridViewX);
            if (row >= 0 && row < TotalRowCount && column >= 0 && column < TotalColumnCount)
            {
                string reason;
                if (!doClickCell(DataGridView, TranslatorClick.Left, row, column, out reason))
                {
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), reason);
                }
            }
            else
            {
                string message = String.Format("Row or Column is out of bounds. Row: {0}, Column: {1}", row, column);
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), message);
            }
        }

        /// <summary>
        /// Same as ClickCell but asks doClickCell for a double click, which performs a full single
        /// click, a short pause and then the double-click sequence.
        /// </summary>
        public void DoubleClickCell(ref ObjectUri o, int row, int column)
        {
            object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "ClickCell");
            DataGridView DataGridView = (DataGridView)DataGridViewX;

            int TotalRowCount = GetDataGridViewXRowCount(DataGridViewX);
            int TotalColumnCount = GetDataGridViewXColumnCount(DataGridViewX);
            if (row >= 0 && row < TotalRowCount && column >= 0 && column < TotalColumnCount)
            {
                string reason;
                if (!doClickCell(DataGridView, TranslatorClick.LeftDouble, row, column, out reason))
                {
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), reason);
                }
            }
            else
            {
                string message = String.Format("Row or Column is out of bounds. Row: {0}, Column: {1}", row, column);
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), message);
            }
        }

        /// <summary>
        /// Sets the cell's Selected property to true; it only adds to the selection and never
        /// clears it.
        /// </summary>
        public void SelectCell(ref ObjectUri o, int row, int column)
        {
            object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "SetCellValue");
            DataGridView DataGridView = (DataGridView)DataGridViewX;

            int TotalRowCount = GetDataGridViewXRowCount(DataGridViewX);
            int TotalColumnCount = GetDataGridViewXColumnCount(DataGridViewX);

            if (row >= 0 && row < TotalRowCount && column >= 0 && column < TotalColumnCount)
            {
                object Cell = DataGridView[column, row];
                if (!Utilities.SetProperty(Cell, true, null, "Selected"))
                {
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "SetSelected", "'Selected'");
                    return;
                }
            }
            else
            {
                string message = String.Format("Row or Column is out of bounds. Row: {0}, Column: {1}", row, column);
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), message);
            }
        }

        /// <summary>
        /// Sets a whole row's Selected flag to value, so passing false deselects the row; the index
        /// is checked against RowCount before the Rows collection is read.
        /// </summary>
        public void SelectRow(ref ObjectUri o, int row, bool value)
        {
            object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "SelectRow");

            int TotalRowCount = GetDataGridViewXRowCount(DataGridViewX);
            if (row >= 0 && row < TotalRowCount)
            {
                object RowsObject;
                if (!Utilities.GetProperty(DataGridViewX, null, "Rows", out RowsObject) || RowsObject == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "GetRows", "'Rows'");
                    return;
                }
                DataGridViewRowCollection rows = (DataGridViewRowCollection)RowsObject;
                if (!Utilities.SetProperty(rows[row], value, null, "Selected"))
                {
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "SetSelected", "'Selected'");
                    return;
                }
            }
            else
            {
                string message = String.Format("Row is out of bounds. Row: {0}", row);
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), message);
            }
        }

        /// <summary>
        /// Sets a whole column's Selected flag to value after checking the index against
        /// ColumnCount; the index and the Columns collection come from separate reads.
        /// </summary>
        public void SelectColumn(ref ObjectUri o, int column, bool value)
        {
            object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "SelectColumn");

            int TotalColumnCount = GetDataGridViewXColumnCount(DataGridViewX);

            if (column >= 0 && column < TotalColumnCount)
            {
                object ColumnObject;
                if (!Utilities.GetProperty(DataGridViewX, null, "Columns", out ColumnObject) || ColumnObject == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "GetColumns", "'Columns'");
                    return;
                }
                DataGridViewColumnCollection columns = (DataGridViewColumnCollection)ColumnObject;
                if (!Utilities.SetProperty(columns[column], value, null, "Selected"))
                {
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "SetSelected", "'Selected'");
                    return;
                }
            }
            else
            {
                string message = String.Format("Column is out of bounds. Column: {0}", column);
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), message);
            }
        }

        /// <summary>
        /// Scrolls the grid by assigning the cell to FirstDisplayedCell, which makes it the first
        /// displayed cell.
        /// </summary>
        public void EnsureVisible(ref ObjectUri o, int row, int column)
        {
            object DataGridViewX = VerifyDevComponentsDataGridViewX(o, "EnsureVisible");
            DataGridView DataGridView = (DataGridView)DataGridViewX;

            int TotalRowCount = GetDataGridViewXRowCount(DataGridViewX);
            int TotalColumnCount = GetDataGridViewXColumnCount(DataGridViewX);
            if (row >= 0 && row < TotalRowCount && column >= 0 && column < TotalColumnCount)
            {
                object Cell = DataGridView[column, row];
                if (!Utilities.SetProperty(DataGridView, Cell, null, "FirstDisplayedCell"))
                {
                    ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "SetFirstDisplayedCell", "'FirstDisplayedCell'");
                    return;
                }
            }
            else
            {
                string message = String.Format("Row or Column is out of bounds. Row: {0}, Column: {1}", row, column);
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), message);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// These event names match the strings the cell handlers pass to ThrowEvent.
        /// </summary>
        public event VirtualGridCellEventDelegate GridCellClicked;
        public event VirtualGridCellEventDelegate GridCellDoubleClicked;
        public event VirtualGridCellEventDelegate GridCellSelected;
        #endregion

		#region SubscribeToEvents / UnsubscribeToEvents
        /// <summary>
        /// Lets the base translator subscribe first, then hooks CellClick, CellDoubleClick and
        /// CurrentCellChanged on supported grids only.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            // No reason to subscribe if we don't support the object in the first place
            if (o == null || !o.GetType().ToString().Equals(DATAGRIDVIEWX))
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), "DataGridViewXTranslator.SubscribeToEvents: Cannot add events for " + (o == null ? "<null>" : o.ToString()));
                return;
            }

            // Each Add method looks the event up by name on the runtime type, so the handlers bind
            // to the control's own events.
            AddGridCellClickedEvent(o);
            AddGridCellDoubleClickedEvent(o);
            AddGridCellSelectedEvent(o);

        
        }
        
        /// <summary>
        /// Mirror of SubscribeToEvents: base removal first, then the three grid handlers, skipped
        /// for null or unsupported objects.
        /// </summary>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            // Wasn't supported in the first place, don't worry about unsubscribing
            if (o == null || !o.GetType().ToString().Equals(DATAGRIDVIEWX))
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), "DataGridViewXTranslator.UnSubscribeToEvents: Cannot remove events for " + (o == null ? "<null>" : o.ToString()));
                return;
            }

            RemoveGridCellClickedEvent(o);
            RemoveGridCellDoubleClickedEvent(o);
            RemoveGridCellSelectedEvent(o);
        }
        #endregion

        #region Event Handling - Cell Clicked
        /// <summary>
        /// Converts OnCellClick, declared with a plain EventArgs, into a delegate of the event's
        /// real handler type so it can be attached by reflection.
        /// </summary>
        private void AddGridCellClickedEvent(object obj)
        {
            EventInfo TheEvent = obj.GetType().GetEvent("CellClick");
            Action<object, EventArgs> d = OnCellClick;
            // The conversion works because the event's argument type derives from EventArgs, which
            // delegate parameter contravariance allows when binding.
            Delegate DotNetDelegate = Delegate.CreateDelegate(TheEvent.EventHandlerType, d.Target, d.Method);
            if (DotNetDelegate == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                return;
            }
            TheEvent.AddEventHandler(obj, DotNetDelegate);
        }

        /// <summary>
        /// A freshly created delegate equals the one added earlier because delegate equality
        /// compares target and method, so RemoveEventHandler finds and detaches the original.
        /// </summary>
        private void RemoveGridCellClickedEvent(object obj)
        {
            EventInfo TheEvent = obj.GetType().GetEvent("CellClick");
            Action<object, EventArgs> d = OnCellClick;
            Delegate DotNetDelegate = Delegate.CreateDelegate(TheEvent.EventHandlerType, d.Target, d.Method);
            TheEvent.RemoveEventHandler(obj, DotNetDelegate);
        }

        /// <summary>
        /// Forwards a grid cell click as GridCellClicked with the clicked row and column,
        /// identified by the broker's id for the grid.
        /// </summary>
        private void OnCellClick(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender.GetType().ToString().Equals(DATAGRIDVIEWX))
                {
                    // CellClick supplies DataGridViewCellEventArgs; a click on a header reports -1
                    // for the header's row or column index, and that -1 is passed on unchanged.
                    DataGridViewCellEventArgs dataGridViewCellEventArgs = (DataGridViewCellEventArgs)e;
                    int row = dataGridViewCellEventArgs.RowIndex;
                    int column = dataGridViewCellEventArgs.ColumnIndex;

                    // GridCellClicked is named by string here, so it must stay spelled the same as
                    // the declared event.
                    ThrowEvent(Broker.GetObjectId(sender), "GridCellClicked", row, column);
                }
            }
            catch (Exception exception)
            {
                ScoutInterop.TraceException(TraceSource.Framework, exception);
            }
        }
        #endregion

        #region Event Handling - Cell Double Clicked
        /// <summary>
        /// Same conversion and attach steps as the click case, for the CellDoubleClick event.
        /// </summary>
        private void AddGridCellDoubleClickedEvent(object obj)
        {
            EventInfo TheEvent = obj.GetType().GetEvent("CellDoubleClick");
            Action<object, EventArgs> d = OnCellDoubleClick;
            Delegate DotNetDelegate = Delegate.CreateDelegate(TheEvent.EventHandlerType, d.Target, d.Method);
            if (DotNetDelegate == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                return;
            }
            TheEvent.AddEventHandler(obj, DotNetDelegate);
        }

        /// <summary>
        /// Detaches the double-click handler using an equal, freshly built delegate.
        /// </summary>
        private void RemoveGridCellDoubleClickedEvent(object obj)
        {
            EventInfo TheEvent = obj.GetType().GetEvent("CellDoubleClick");
            Action<object, EventArgs> d = OnCellDoubleClick;
            Delegate DotNetDelegate = Delegate.CreateDelegate(TheEvent.EventHandlerType, d.Target, d.Method);
            TheEvent.RemoveEventHandler(obj, DotNetDelegate);
        }

        /// <summary>
        /// Forwards a cell double click as GridCellDoubleClicked with the row and column from the
        /// event arguments, header clicks included as -1.
        /// </summary>
        private void OnCellDoubleClick(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender.GetType().ToString().Equals(DATAGRIDVIEWX))
                {
                    DataGridViewCellEventArgs dataGridViewCellEventArgs = (DataGridViewCellEventArgs)e;
                    int row = dataGridViewCellEventArgs.RowIndex;
                    int column = dataGridViewCellEventArgs.ColumnIndex;

                    ThrowEvent(Broker.GetObjectId(sender), "GridCellDoubleClicked", row, column);
                }
            }
            catch (Exception exception)
            {
                ScoutInterop.TraceException(TraceSource.Framework, exception);
            }
        }
        #endregion

        #region Event Handling - Cell Selected
        /// <summary>
        /// Selection is tracked through CurrentCellChanged rather than a selection event, so it
        /// fires when the current cell moves, keyboard moves included.
        /// </summary>
        private void AddGridCellSelectedEvent(object obj)
        {
            EventInfo TheEvent = obj.GetType().GetEvent("CurrentCellChanged");
            Action<object, EventArgs> d = OnCurrentCellChanged;
            Delegate DotNetDelegate = Delegate.CreateDelegate(TheEvent.EventHandlerType, d.Target, d.Method);
            if (DotNetDelegate == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                return;
            }
            TheEvent.AddEventHandler(obj, DotNetDelegate);
        }

        /// <summary>
        /// Detaches the current-cell handler using an equal, freshly built delegate.
        /// </summary>
        private void RemoveGridCellSelectedEvent(object obj)
        {
            EventInfo TheEvent = obj.GetType().GetEvent("CurrentCellChanged");
            Action<object, EventArgs> d = OnCurrentCellChanged;
            Delegate DotNetDelegate = Delegate.CreateDelegate(TheEvent.EventHandlerType, d.Target, d.Method);
            TheEvent.RemoveEventHandler(obj, DotNetDelegate);
        }

        /// <summary>
        /// Reads the coordinates from the grid's CurrentCell because this event's arguments carry
        /// no cell position.
        /// </summary>
        private void OnCurrentCellChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender.GetType().ToString().Equals(DATAGRIDVIEWX))
                {
                    DataGridView dataGridView = (DataGridView)sender;
                    // When the grid has no current cell, CurrentCell is null, so the exception is
                    // caught below and no GridCellSelected is raised.
                    int row = dataGridView.CurrentCell.RowIndex;
                    int column = dataGridView.CurrentCell.ColumnIndex;

                    ThrowEvent(Broker.GetObjectId(sender), "GridCellSelected", row, column);
                }
            }
            catch (Exception exception)
            {
                ScoutInterop.TraceException(TraceSource.Framework, exception);
            }
        }
        #endregion

        #region Helper Methods
		/// <summary>
		/// Only resolves the id through the broker; it checks for null and does not check the
		/// object's type, leaving that to the callers' casts.
		/// </summary>
		private object VerifyDevComponentsDataGridViewX(ObjectUri o, string methodName)
		{
			object obj = Broker.GetObjectFromId(o.Id);
            if (obj == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(10), FAILED_TO_GET_LOG_MESSAGE, methodName, "DataGridViewX");
                // A missing object is the one failure here that throws, after tracing the calling
                // method's name.
                throw new ArgumentNullException("o");
            }
			return obj;
		}

        /// <summary>
        /// Shared by all bounds checks; returns -1 when RowCount cannot be read, which makes every
        /// row index fail those checks.
        /// </summary>
        private int GetDataGridViewXRowCount(object dataGridViewX)
        {
            object RowCountObject;
            if (!Utilities.GetProperty(dataGridViewX, null, "RowCount", out RowCountObject) || RowCountObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "GetRowCount", "'RowCount'");
                return -1;
            }
            return (int)RowCountObject;
        }

        /// <summary>
        /// Column counterpart of GetDataGridViewXRowCount, with the same -1 result on failure.
        /// </summary>
        private int GetDataGridViewXColumnCount(object dataGridViewX)
        {
            object ColumnCountObject;
            if (!Utilities.GetProperty(dataGridViewX, null, "ColumnCount", out ColumnCountObject) || ColumnCountObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, (TraceLevel)(20), FAILED_TO_GET_LOG_MESSAGE, "GetColumnCount", "'ColumnCount'");
                return -1;
            }
            return (int)ColumnCountObject;
        }

        /// <summary>
        /// Simulates a mouse click by calling the grid's protected mouse and click handlers
        /// directly, not by sending input; returns true once the handlers ran, with reason set on
        /// failure.
        /// </summary>
        private bool doClickCell(DataGridView grid, TranslatorClick click, int row, int column, out string reason)
        {
            bool success = false;

            reason = String.Empty;

            // The false argument asks for the full cell rectangle rather than one clipped to the
            // visible area; a cell not on screen yields an empty rectangle.
            Rectangle rect = grid.GetCellDisplayRectangle(column, row, false);

            MouseButtons button = MouseButtons.None;
            // Single and double variants map to the same button; whether a double click is sent is
            // decided later from click itself.
            switch (click)
            {
                case TranslatorClick.Left:
                case TranslatorClick.LeftDouble:
                    button = MouseButtons.Left;
                    break;
                case TranslatorClick.Right:
                case TranslatorClick.RightDouble:
                    button = MouseButtons.Right;
                    break;
                // An unknown value leaves the button as None, so the whole click block is skipped
                // and false is returned with this reason.
                default:
                    reason = String.Format("Unknown TranslatorClick: {0}", click);
                    break;
            }

            if (button != MouseButtons.None)
            {
                // The press point is the rectangle's centre; for Left 40, Width 100, Top 22,
                // Height 20 it is (90, 32), and an empty rectangle gives (0, 0).
                MouseEventArgs mouseEventArgsDown = new MouseEventArgs(button, 1, (rect.Left) + (rect.Width / 2),
                    (rect.Top) + (rect.Height / 2), 0);

                Type t = typeof(DataGridView);
                
                // The handlers are protected, so they are found with NonPublic on DataGridView,
                // and Invoke still dispatches to any override in the derived grid.
                MethodInfo mouseDownMethod = t.GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
                MethodInfo mouseUpMethod = t.GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic);
                MethodInfo clickMethod = t.GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);
                MethodInfo doubleClickMethod = t.GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);
                
                // All four handlers must be found before anything runs, so a partial click
                // sequence is never sent.
                if (mouseDownMethod != null && mouseUpMethod != null && clickMethod != null && doubleClickMethod != null)
                {
                    // emulate click
                    mouseDownMethod.Invoke(grid, new object[] { mouseEventArgsDown });
                    // The order is down, click, up, and the same arguments object serves every
                    // call, since OnClick accepts any EventArgs.
                    clickMethod.Invoke(grid, new object[] { mouseEventArgsDown });
                    mouseUpMethod.Invoke(grid, new object[] { mouseEventArgsDown });

                    // A double click is sent only after one complete single click, as the second
                    // half of the gesture.
                    if (click == TranslatorClick.LeftDouble || click == TranslatorClick.RightDouble)
                    {
                        // give a little pause between the click and for the double click
                        System.Threading.Thread.Sleep(50);
                        
                        // emulate double-click
                        mouseDownMethod.Invoke(grid, new object[] { mouseEventArgsDown });
                        // The second press is followed by OnDoubleClick and then the release,
                        // mirroring the order of the first click.
                        doubleClickMethod.Invoke(grid, new object[] { mouseEventArgsDown });
                        mouseUpMethod.Invoke(grid, new object[] { mouseEventArgsDown });
                    }

                    success = true;
                }
                else
                {
                    // This message names only two handlers, but it is used when any of the four
                    // lookups fails.
                    reason = "Unable to query OnMouseDown or OnMouseUp";
                }
            }
            // Stays false for an unknown click type or missing handlers, and is true only after
            // the handlers have run.
            return success;
        }
		#endregion
	}
}
