/*
 * Bridges Windows Forms grid controls, both the older DataGrid and the DataGridView, to a remote
 * grid interface so that calls arriving with an object ID can read, edit, select and click cells.
 * Each interface method first resolves the ID through the broker to a live Control, then branches
 * on the concrete grid type. DataGridView calls work on the control's own rows and cells, while
 * DataGrid calls go through the bound DataTable and DataView found by GetTable and GetView. Going
 * the other way, grid event handlers report clicks and selection changes back by name through
 * ThrowEvent. The DataGrid mouse-up handler keeps click timestamps in instance fields, so that
 * timing is shared by every DataGrid this translator serves.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;

using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.DotNet.Interfaces;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	/// <summary>
	/// Translator registered for grid controls; the methods that take an ObjectUri expect o.Id to
	/// name a DataGrid or DataGridView already known to the broker, and anything else raises an
	/// ApplicationException after being traced.
	/// </summary>
	public class DataGridTranslator : BaseControlTranslator, IVirtualGrid
	{
		#region Constructors
		public DataGridTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{ }
		#endregion

		#region Overrides

		/// <summary>
		/// Claims both grid families and nothing else; a null object is rejected up front, so the
		/// two type checks below never see null.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null)
				return false;

			if (o is DataGrid)
				return true;

			if (o is DataGridView)
				return true;

			return false;
		}

		/// <summary>
		/// Gives the assembly-qualified name of the remote interface for supported objects, and an
		/// empty string otherwise, so callers can detect "not mine" without catching exceptions.
		/// </summary>
		public override String VirtualInterfaceTypeName(Object o)
		{
			if (Supports(o))
				return "RaltaRix.Virtual.Interfaces.IVirtualGrid,RaltaRix.Virtual.Interfaces";

			return string.Empty;
		}

		/// <summary>
		/// Same pattern as the interface name: an assembly-qualified target type for supported
		/// grids, an empty string for anything else.
		/// </summary>
		public override String TargetTypeName(Object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualGrid, RaltaRix.Adapters.Virtual";

			return string.Empty;
		}

		#endregion

		#region IVirtualGrid Members

		/// <summary>
		/// Row count as the user sees it: DataGridView reports RowCount, while DataGrid counts the
		/// rows of the view it displays, so rows hidden by a RowFilter are not counted.
		/// </summary>
		public virtual int GetRowCount(ref ObjectUri o)
		{
			// The "as Control" cast leaves c null both when the ID resolves to nothing and when it
			// resolves to a non-control, and both cases end in the same ArgumentNullException.
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				throw new ArgumentNullException("o");

			if (c is DataGridView)
			{
				DataGridView grid = c as DataGridView;
				return grid.RowCount;
			}
			else if (c is DataGrid)
			{
				DataTable table = GetTable(c as DataGrid);

				// The count comes from GetView rather than the table so it matches the displayed
				// order and filter; for a view with a filter hiding 3 of 10 table rows this
				// returns 7.
				if (table != null)
					return GetView(c as DataGrid).Count;

				// -1 means the DataGrid has no binding that GetTable can resolve, such as a
				// DataSet holding two tables.
				return -1;
			}

			String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
			ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
			throw new ApplicationException(mesg);
		}

		/// <summary>
		/// Column count follows the same branching as GetRowCount, with -1 again meaning the
		/// DataGrid has no resolvable table.
		/// </summary>
		public virtual int GetColumnCount(ref ObjectUri o)
		{
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				throw new ArgumentNullException("o");

			if (c is DataGridView)
			{
				DataGridView grid = c as DataGridView;
				return grid.ColumnCount;
			}
			else if (c is DataGrid)
			{
				DataTable table = GetTable(c as DataGrid);

				// DataGrid columns are counted from the DataTable schema, not from any table style
				// on the grid.
				if (table != null)
					return table.Columns.Count;

				return -1;
			}

			String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
			ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
			throw new ApplicationException(mesg);
		}

		/// <summary>
		/// Returns the index of the selected row, or -1 when it cannot be determined; that -1 path
		/// is traced but does not throw.
		/// </summary>
		public virtual int GetSelectedRow(ref ObjectUri o)
		{
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				throw new ArgumentNullException("o");

			if (c is DataGridView)
			{
				DataGridView grid = c as DataGridView;

				// Only the two row-oriented selection modes are read; in a cell or column mode
				// SelectedRows is not consulted at all.
				if ((grid.SelectionMode == DataGridViewSelectionMode.FullRowSelect) || (grid.SelectionMode == DataGridViewSelectionMode.RowHeaderSelect))
				{
					// Exactly one selected row is required; with zero or several selected the
					// method traces and falls through to -1.
					if (grid.SelectedRows.Count == 1)
					{
						return grid.SelectedRows[0].Index;
					}
					else
						ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, "Unexpected result: SelectedRows.Count != 1");
				}
				else
				{
					String mesg = "Grid not in a row select mode: " + grid.SelectionMode.ToString();
					ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				}
			}
			else if (c is DataGrid)
			{
				// DataGrid has no row selection collection here, so the current row stands in for
				// the selected row.
				return (c as DataGrid).CurrentRowIndex;
			}
			else
			{
				String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				throw new ApplicationException(mesg);
			}

			return -1;
		}

		/// <summary>
		/// Column counterpart of GetSelectedRow, returning -1 when the grid is not in a column
		/// selection mode.
		/// </summary>
		public virtual int GetSelectedColumn(ref ObjectUri o)
		{
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				throw new ArgumentNullException("o");

			if (c is DataGridView)
			{
				DataGridView grid = c as DataGridView;

				if ((grid.SelectionMode == DataGridViewSelectionMode.FullColumnSelect) || (grid.SelectionMode == DataGridViewSelectionMode.ColumnHeaderSelect))
				{
					// Takes the first entry of SelectedColumns, so with several columns selected
					// only one index is reported.
					return grid.SelectedColumns[0].Index;
				}
				else
					ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, "The grid is not in column selection mode.");
			}
			else if (c is DataGrid)
			{
				// For DataGrid the column of the current cell is reported, mirroring
				// GetSelectedRow's use of the current row.
				return (c as DataGrid).CurrentCell.ColumnNumber;
			}
			else
			{
				String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				throw new ApplicationException(mesg);
			}

			return -1;
		}

		/// <summary>
		/// Reads one cell as text; any index outside the grid produces a trace and an empty string
		/// rather than an exception.
		/// </summary>
		public virtual String GetCellValue(ref ObjectUri o, int row, int column)
		{
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				throw new ArgumentNullException("o");

			if (c is DataGridView)
			{
				DataGridView grid = c as DataGridView;

				// Both indexes are checked against the live counts before indexing, so row 5 on a
				// 5-row grid is out of bounds and reaches the trace below.
				if (row >= 0 && row < grid.RowCount && column >= 0 && column < grid.ColumnCount)
					return grid.Rows[row].Cells[column].Value == null ? string.Empty : grid.Rows[row].Cells[column].Value.ToString();
			}
			else if (c is DataGrid)
			{
				DataTable table = GetTable(c as DataGrid);
				// Row indexes address the view, not the table, so row 0 is the first row in
				// displayed sort order.
				DataView view = GetView(c as DataGrid);

				// A DBNull cell value is not null, but DBNull.ToString returns an empty string, so
				// missing data still reads as empty.
				if (table != null && row >= 0 && row < view.Count && column >= 0 && column < table.Columns.Count)
					return view[row].Row[column] == null ? string.Empty : view[row].Row[column].ToString();
			}
			else
			{
				String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				throw new ApplicationException(mesg);
			}

			// Reached only when a grid branch did not return, which means the indexes were out of
			// range or, for DataGrid, no table was resolved.
			ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, "Cell out of bounds");
			return string.Empty;
		}

		/// <summary>
		/// Returns a column's identifying text for the given index, or an empty string when the
		/// index is out of range.
		/// </summary>
		public virtual String GetColumnHeader(ref ObjectUri o, int columnId)
		{
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				throw new ArgumentNullException("o");

			if (c is DataGridView)
			{
				DataGridView grid = (DataGridView)c;

				// DataGridView returns the column Name, not HeaderText, so the value matches what
				// GetColumnIndexByHeader compares against.
				if (columnId >= 0 && columnId < grid.ColumnCount)
					return grid.Columns[columnId].Name;
			}
			else if (c is DataGrid)
			{
				DataTable table = GetTable(c as DataGrid);

				// DataGrid columns are identified by the DataTable ColumnName.
				if (columnId >= 0 && columnId < table.Columns.Count)
					return table.Columns[columnId].ColumnName;
			}
			else
			{
				String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				throw new ApplicationException(mesg);
			}

			return string.Empty;
		}

		/// <summary>
		/// Reverse lookup of GetColumnHeader: the first column whose name equals header exactly, or
		/// -1 when none match.
		/// </summary>
		public virtual int GetColumnIndexByHeader(ref ObjectUri o, String header)
		{
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				throw new ArgumentNullException("o");

			if (c is DataGridView)
			{
				DataGridView grid = (DataGridView)c;

				// The comparison is ordinal and case-sensitive, so "Name" does not match "name";
				// with duplicate names the lowest index wins.
				for (int n = 0; n < grid.Columns.Count; n++)
					if (grid.Columns[n].Name.Equals(header))
						return n;
			}
			else if (c is DataGrid)
			{
				DataTable table = GetTable(c as DataGrid);

				// Walks the DataTable schema with the same exact-match rule as the DataGridView
				// branch.
				for (int n = 0; n < table.Columns.Count; n++)
					if (table.Columns[n].ColumnName.Equals(header))
						return n;
			}
			else
			{
				String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				throw new ApplicationException(mesg);
			}

			return -1;
		}

		/// <summary>
		/// Writes text into a cell after converting it to the cell's type; an out-of-range cell is
		/// silently skipped, and a failed conversion is traced without changing the cell.
		/// </summary>
		public virtual void SetCellValue(ref ObjectUri o, int row, int column, String value)
		{
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				throw new ArgumentNullException("o");

			if (c is DataGridView)
			{
				DataGridView grid = (DataGridView)c;

				if (row >= 0 && row < grid.RowCount && column >= 0 && column < grid.ColumnCount)
				{
					string val = value;

					string failureReason = string.Empty;
					object newValue = null;
					// The target type is the cell's ValueType, so a column typed Int32 accepts
					// "42" but rejects "4.2", and in that case the old value stays.
					if (!ConvertCellValue(grid.Rows[row].Cells[column].ValueType, val, out newValue, out failureReason))
					{
						ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, failureReason);
					}
					else
						grid.Rows[row].Cells[column].Value = newValue;
				}
			}
			else if (c is DataGrid)
			{
				DataTable table = GetTable(c as DataGrid);
				DataView view = GetView(c as DataGrid);

				// Bounds use the view count, matching GetCellValue, so the row written is the row
				// at that position in the displayed order.
				if (row >= 0 && row < view.Count && column >= 0 && column < table.Columns.Count)
				{
					string val = value;

					string failureReason = string.Empty;
					object newValue = null;
					// The DataGrid branch converts to the DataColumn's DataType rather than to any
					// type the grid's styles use.
					if (!ConvertCellValue(table.Columns[column].DataType, val, out newValue, out failureReason))
					{
						ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, failureReason);
					}					
					else
						view[row].Row[column] = newValue;
				}
			}
			else
			{
				String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				throw new ApplicationException(mesg);
			}
		}

		/// <summary>
		/// Simulates a left click on a cell; DataGridView gets synthetic mouse calls through
		/// doClickCell, while DataGrid only has its current cell moved.
		/// </summary>
		public virtual void ClickCell(ref ObjectUri o, int row, int column)
		{
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				throw new ArgumentNullException("o");

			if (c is DataGridView)
			{
				DataGridView grid = (DataGridView)c;

				// Out-of-range cells are traced and ignored, so doClickCell is only ever called
				// with a valid row and column.
				if (row >= 0 && row < grid.RowCount && column >= 0 && column < grid.ColumnCount)
				{
					// click cell. if fail, log the reason
					string failureReason;
					// doClickCell computes the click point from the cell's display rectangle, so
					// its result depends on where the cell currently sits on screen.
					if (!doClickCell(grid, TranslatorClick.LeftClick, row, column, out failureReason))
					{
						ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, failureReason);
					}
				}
				else
				{
					ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, "Cell is out of bounds");
					return;
				}
			}
			else if (c is DataGrid)
			{
				DataGrid grid = (DataGrid)c;
				DataTable table = GetTable(c as DataGrid);
				// DataGrid bounds are checked against the table's Rows count, not the view's, and
				// an out-of-range DataGrid cell returns without a trace.
				if (row >= 0 && row < table.Rows.Count && column >= 0 && column < table.Columns.Count)
				{
					// Setting CurrentCell moves focus to the cell without raising mouse events;
					// the grid's own CurrentCellChanged event still fires.
					grid.CurrentCell = new System.Windows.Forms.DataGridCell(row, column);
				}
			}
			else
			{
				String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				throw new ApplicationException(mesg);
			}
		}

		/// <summary>
		/// Double-click counterpart of ClickCell, sending the double-click sequence to DataGridView
		/// and a current-cell move plus OnPerformDoubleClick to DataGrid.
		/// </summary>
		public virtual void DoubleClickCell(ref ObjectUri o, int row, int column)
		{
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				throw new ArgumentNullException("o");

			if (c is DataGridView)
			{
				DataGridView grid = c as DataGridView;

				if (row >= 0 && row < grid.RowCount && column >= 0 && column < grid.ColumnCount)
				{
					string failureReason;
					// LeftDoubleClick makes doClickCell send a full single click, wait 50 ms, then
					// send a second down, double-click and up.
					if (!doClickCell(grid, TranslatorClick.LeftDoubleClick, row, column, out failureReason))
					{
						ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, failureReason);
					}
				}
				else
				{
					ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, "Cell is out of bounds");
					return;
				}
			}
			else if (c is DataGrid)
			{
				// set the current cell, then invoke the OnPerformDoubleClick method
				DataGrid grid = (DataGrid)c;
				DataTable table = GetTable(c as DataGrid);
				// Same table-based bounds as ClickCell; if the cell is out of range neither the
				// current cell nor the double click is sent.
				if (row >= 0 && row < table.Rows.Count && column >= 0 && column < table.Columns.Count)
				{
					grid.CurrentCell = new System.Windows.Forms.DataGridCell(row, column);
					OnPerformDoubleClick(c);
				}
			}
			else
			{
				String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				throw new ApplicationException(mesg);
			}
		}

		/// <summary>
		/// Marks one cell as selected; unlike the other interface methods, an unresolved ID returns
		/// quietly instead of throwing.
		/// </summary>
		public virtual void SelectCell(ref ObjectUri o, int row, int column)
		{
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				return;

			if (c is DataGridView)
			{
				DataGridView grid = c as DataGridView;

				// Setting Selected on the cell honours the grid's selection mode and MultiSelect
				// settings, and other selected cells are left as they are.
				if (row >= 0 && row < grid.RowCount && column >= 0 && column < grid.ColumnCount)
					grid.Rows[row].Cells[column].Selected = true;
			}
			else if (c is DataGrid)
			{
				DataGrid grid = (DataGrid)c;

				DataTable table = GetTable(c as DataGrid);
				// For DataGrid, selecting a cell means making it the current cell, with bounds
				// checked against the table rows.
				if (row >= 0 && row < table.Rows.Count && column >= 0 && column < table.Columns.Count)
					grid.CurrentCell = new System.Windows.Forms.DataGridCell(row, column);
			}
			else
			{
				String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				throw new ApplicationException(mesg);
			}
		}

		/// <summary>
		/// Selects or deselects a row on a DataGridView in a row selection mode; for DataGrid it
		/// moves the current row to row, regardless of value.
		/// </summary>
		public virtual void SelectRow(ref ObjectUri o, int row, bool value)
		{
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				throw new ArgumentNullException("o");

			if (c is DataGridView)
			{
				DataGridView grid = c as DataGridView;

				if (grid.SelectionMode == DataGridViewSelectionMode.FullRowSelect || grid.SelectionMode == DataGridViewSelectionMode.RowHeaderSelect)
				{
					// The check against Rows.Count rejects negatives and indexes at or past the
					// end before the indexer could throw.
					if (row >= 0 && row < grid.Rows.Count)
					{
						grid.Rows[row].Selected = value;
					}
					else
						ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, "Row is out of bounds");
				}
				else
				{
					string mesg = "Grid is not in row select mode: " + grid.SelectionMode.ToString();
					ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				}
			}
			else if (c is DataGrid)
			{
				DataGrid grid = (DataGrid)c;

				DataTable table = GetTable(c as DataGrid);

				if (row >= 0 && row < table.Rows.Count)
				{
					// CurrentRowIndex on DataGrid both moves the highlight and changes the current
					// position of the binding.
					grid.CurrentRowIndex = row;
				}
			}
			else
			{
				String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				throw new ApplicationException(mesg);
			}
		}

		/// <summary>
		/// Selects a column on a DataGridView by whichever mechanism its column selection mode
		/// uses; DataGrid only traces that this is unsupported.
		/// </summary>
		public virtual void SelectColumn(ref ObjectUri o, int column, bool value)
		{
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				throw new ArgumentNullException("o");

			if (c is DataGridView)
			{
				DataGridView grid = (DataGridView)c;

				if (column >= 0 && column < grid.ColumnCount)
				{
					// In FullColumnSelect the column itself carries the selection state.
					if (grid.SelectionMode == DataGridViewSelectionMode.FullColumnSelect)
					{
						grid.Columns[column].Selected = value;
					}
					else if (grid.SelectionMode == DataGridViewSelectionMode.ColumnHeaderSelect)
					{
						// In ColumnHeaderSelect the selection is set on the column's header cell
						// instead of on the column.
						grid.Columns[column].HeaderCell.Selected = value;
					}
					else
					{
						string mesg = "Grid is not in column select mode: " + grid.SelectionMode.ToString();
						ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
					}
				}
				else
				{
					string mesg = "Column index out of bounds. Index: " + column.ToString();
					ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				}
			}
			else if (c is DataGrid)
			{
				string mesg = "DataGrid does not support Column selection";
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
			}
			else
			{
				String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				throw new ApplicationException(mesg);
			}
		}

		/// <summary>
		/// Scrolls a DataGridView so the given cell is the first displayed; the DataGrid branch
		/// only traces.
		/// </summary>
		public virtual void EnsureVisible(ref ObjectUri o, int row, int column)
		{
			Control c = Broker.GetObjectFromId(o.Id) as Control;

			if (c == null)
				throw new ArgumentNullException("o");

			if (c is DataGridView)
			{
				DataGridView grid = (DataGridView)c;

				if (row >= 0 && row < grid.Rows.Count && column >= 0 && column < grid.ColumnCount)
				{
					// Assigning FirstDisplayedCell scrolls both vertically and horizontally to
					// bring the cell to the top-left of the visible area.
					grid.FirstDisplayedCell = grid.Rows[row].Cells[column];
				}
				else
				{
					string mesg = string.Format("Row or column is out of bounds. Row: {0}, Column: {1}", row, column);
					ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);					
				}
			}
			else if (c is DataGrid)
			{
				String mesg = "DataGrid does not support EnsureVisible";
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
			}
			else
			{
				String mesg = "Control is not a DataGrid or DataGridView. Type: " + c.GetType().FullName;
				ScoutInterop.Trace(TraceSource.All, TraceLevel.Error, mesg);
				throw new ApplicationException(mesg);
			}
		}

		/// <summary>
		/// The add and remove accessors keep no handlers, so subscribing through the interface
		/// stores nothing; notifications leave through ThrowEvent, using these event names as
		/// strings.
		/// </summary>
		public virtual event VirtualGridCellEventDelegate GridCellClicked
		{
			add { }
			remove { }
		}

		public virtual event VirtualGridCellEventDelegate GridCellDoubleClicked
		{
			add { }
			remove { }
		}

		public virtual event VirtualGridCellEventDelegate GridCellSelected
		{
			add { }
			remove { }
		}

		#endregion

		#region SubscribeToEvents/UnSubscribeToEvents

		/// <summary>
		/// Base wiring runs first, then DataGridView instances get five extra handlers; any other
		/// object receives only what the base class wires.
		/// </summary>
		public override void SubscribeToEvents(Object o)
		{
			base.SubscribeToEvents(o);

			Control c = o as Control;

			if (c == null)
				return;

			if (c is DataGridView)
			{
				DataGridView grid = o as DataGridView;

				// wireup the events
				grid.CellClick += new DataGridViewCellEventHandler(OnDataGridViewCellClick);
				// Cell click and double click report left-button actions, while the mouse down and
				// up handlers cover the other button and click-count cases.
				grid.CellDoubleClick += new DataGridViewCellEventHandler(OnDataGridViewCellDoubleClick);
				grid.CellMouseDown += new DataGridViewCellMouseEventHandler(OnDataGridViewCellMouseDown);
				grid.CellMouseUp += new DataGridViewCellMouseEventHandler(OnDataGridViewCellMouseUp);
				// CurrentCellChanged drives the GridCellSelected notification, including changes
				// made by keyboard navigation.
				grid.CurrentCellChanged += new EventHandler(OnCurrentCellChanged);
				return;
			}
		}

		/// <summary>
		/// Mirrors SubscribeToEvents handler for handler, so the two lists must be kept in step.
		/// </summary>
		public override void UnSubscribeToEvents(Object o)
		{
			base.UnSubscribeToEvents(o);

			Control c = o as Control;

			if (c == null)
				return;

			if (c is DataGridView)
			{
				DataGridView grid = o as DataGridView;
				// unwire the events
				grid.CellClick -= new DataGridViewCellEventHandler(OnDataGridViewCellClick);
				grid.CellDoubleClick -= new DataGridViewCellEventHandler(OnDataGridViewCellDoubleClick);
				grid.CellMouseDown -= new DataGridViewCellMouseEventHandler(OnDataGridViewCellMouseDown);
				grid.CellMouseUp -= new DataGridViewCellMouseEventHandler(OnDataGridViewCellMouseUp);
				grid.CurrentCellChanged -= new EventHandler(OnCurrentCellChanged);
				return;
			}
		}
		#endregion

		#region Events


		/// <summary>
		/// Reports the new current cell as GridCellSelected, using the broker ID of the grid rather
		/// than the grid itself.
		/// </summary>
		private void OnCurrentCellChanged(object sender, EventArgs e)
		{
			DataGridView c = sender as DataGridView;

			if (c != null)
			{
				// Supporting events
				try
				{
					// CurrentCell is null when the grid has no current cell, for example after its
					// rows are cleared, and then nothing is reported.
					if (c.CurrentCell != null)
					{
						int col = c.CurrentCell.ColumnIndex;
						int row = c.CurrentCell.RowIndex;

						ThrowEvent(Broker.GetIdFromObject(c), "GridCellSelected", row, col);
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// Maps a mouse press on a cell to a click or double-click notification depending on button
		/// and click count.
		/// </summary>
		private void OnDataGridViewCellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			DataGridView c = sender as DataGridView;

			if (c != null)
			{
				// Supporting events
				try
				{
					int rowIndex = e.RowIndex;
					int columnIndex = e.ColumnIndex;

					// Header clicks carry a row or column index of -1, so this indexer throws, the
					// catch below swallows it, and clicks on headers send nothing.
					DataGridViewCell cell = c.Rows[rowIndex].Cells[columnIndex];

					string cellName = cell.OwningColumn.HeaderText;
					string cellText = string.Empty;

					if (cell.Value != null)
						cellText = cell.Value.ToString();

					// The indexes are re-read from the resolved cell, which matches the event's
					// indexes for any cell that resolved.
					columnIndex = cell.ColumnIndex;
					rowIndex = cell.RowIndex;

					int clickNum = e.Clicks;

					// A left single press is skipped so that OnDataGridViewCellClick, which also
					// fires for it, produces the only GridCellClicked.
					if (e.Button == MouseButtons.Left && clickNum == 1)
					{
						// Left single clicks are reported by the cell-click handler
					}
					else if (e.Button == MouseButtons.Right && clickNum == 1)
					{
						// A right single click is reported as GridCellClicked; the mouse-up
						// handler does the same, so one right click yields two notifications.
						ThrowEvent(Broker.GetIdFromObject(c), "GridCellClicked", rowIndex, columnIndex);
					}
					else if (e.Button == MouseButtons.Left && clickNum == 2)
					{
						ThrowEvent(Broker.GetIdFromObject(c), "GridCellDoubleClicked", rowIndex, columnIndex);
					}
					else if (e.Button == MouseButtons.Right && clickNum == 2)
					{
						// Right double clicks are reported under the same GridCellDoubleClicked
						// name as left ones, so the button is not distinguished downstream.
						ThrowEvent(Broker.GetIdFromObject(c), "GridCellDoubleClicked", rowIndex, columnIndex);
					}
				}
				catch { }
			}

		}

		/// <summary>
		/// Same button and click-count mapping as OnDataGridViewCellMouseDown, applied to the
		/// release of the button.
		/// </summary>
		private void OnDataGridViewCellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
		{
			DataGridView c = sender as DataGridView;

			if (c != null)
			{
				// Supporting events
				try
				{
					int rowIndex = e.RowIndex;
					int columnIndex = e.ColumnIndex;

					DataGridViewCell cell = c.Rows[rowIndex].Cells[columnIndex];

					string cellName = cell.OwningColumn.HeaderText;
					string cellText = string.Empty;

					if (cell.Value != null)
						cellText = cell.Value.ToString();

					columnIndex = cell.ColumnIndex;
					rowIndex = cell.RowIndex;

					int clickNum = e.Clicks;

					if (e.Button == MouseButtons.Left && clickNum == 1)
					{
						// Left single clicks are reported by the cell-click handler
					}
					else if (e.Button == MouseButtons.Right && clickNum == 1)
					{
						ThrowEvent(Broker.GetIdFromObject(c), "GridCellClicked", rowIndex, columnIndex);
					}
					else if (e.Button == MouseButtons.Left && clickNum == 2)
					{
						ThrowEvent(Broker.GetIdFromObject(c), "GridCellDoubleClicked", rowIndex, columnIndex);
					}
					else if (e.Button == MouseButtons.Right && clickNum == 2)
					{
						ThrowEvent(Broker.GetIdFromObject(c), "GridCellDoubleClicked", rowIndex, columnIndex);
					}
				}
				catch { }
			}

		}


		/// <summary>
		/// Reports a DataGridView cell click as GridCellClicked; CellClick fires for keyboard
		/// activation as well as the mouse.
		/// </summary>
		private void OnDataGridViewCellClick(object sender, DataGridViewCellEventArgs e)
		{
			DataGridView c = sender as DataGridView;

			if (c != null)
			{
				// Supporting events
				try
				{
					int rowIndex = e.RowIndex;
					int columnIndex = e.ColumnIndex;

					// As in the mouse handlers, a header click gives a -1 index, throws here, and
					// is silently dropped.
					DataGridViewCell cell = c.Rows[rowIndex].Cells[columnIndex];

					string cellName = cell.OwningColumn.HeaderText;
					string cellText = string.Empty;

					if (cell.Value != null)
						cellText = cell.Value.ToString();

					columnIndex = cell.ColumnIndex;
					rowIndex = cell.RowIndex;

					ThrowEvent(Broker.GetIdFromObject(c), "GridCellClicked", rowIndex, columnIndex);
				}
				catch { }
			}

		}

		/// <summary>
		/// Reports a DataGridView cell double click; a left double press is also reported by the
		/// mouse down and up handlers when Clicks is 2.
		/// </summary>
		private void OnDataGridViewCellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			DataGridView c = sender as DataGridView;

			if (c != null)
			{
				// Supporting events
				try
				{
					int rowIndex = e.RowIndex;
					int columnIndex = e.ColumnIndex;

					DataGridViewCell cell = c.Rows[rowIndex].Cells[columnIndex];

					string cellName = cell.OwningColumn.HeaderText;
					string cellText = string.Empty;

					if (cell.Value != null)
						cellText = cell.Value.ToString();

					columnIndex = cell.ColumnIndex;
					rowIndex = cell.RowIndex;

					ThrowEvent(Broker.GetIdFromObject(c), "GridCellDoubleClicked", rowIndex, columnIndex);
				}
				catch { }
			}

		}

		/// <summary>
		/// DataGrid press handler: reports the current cell, not the cell under the pointer, as
		/// GridCellClicked.
		/// </summary>
		private void OnDataGridMouseDown(object sender, MouseEventArgs e)
		{
			DataGrid c = sender as DataGrid;

			if (c != null)
			{
				// Supporting events
				try
				{
					int rowIndex = c.CurrentCell.RowNumber;
					int columnIndex = c.CurrentCell.ColumnNumber;

					DataTable table = GetTable(c as DataGrid);
					// An index outside the bound table ends the handler quietly; GetTable
					// returning null makes the Rows access throw, which the catch absorbs.
					if (rowIndex < 0 || rowIndex >= table.Rows.Count || columnIndex < 0 || columnIndex >= table.Columns.Count)
						return;

					string cellName = string.Empty;

					if (table.Columns[columnIndex].ColumnName != null)
						cellName = table.Columns[columnIndex].ColumnName;

					string cellText = string.Empty;

					if (table.Rows[rowIndex][columnIndex] != null)
						cellText = table.Rows[rowIndex][columnIndex].ToString();

					ThrowEvent(Broker.GetIdFromObject(c), "GridCellClicked", rowIndex, columnIndex);
				}
				catch { }
			}

		}

		/// <summary>
		/// Ticks are 100 ns units, so 100 * 10000 = 1,000,000 ticks, which is 0.1 s of dead time
		/// after a double click is sent.
		/// </summary>
		private const long betweenMouseClickDifficultyIntervalSeconds = 100 * 10000; // 0.1 seconds
		/// <summary>
		/// 3,333,333 ticks is about 0.333 s; a mouse-up within this span of the last reported
		/// single click counts as a double click.
		/// </summary>
		private const long maximumTimeBetweenClicksSeconds = 3333333; // about 1/3 second
		/// <summary>
		/// Timestamps shared by every DataGrid this translator instance serves; zero means no click
		/// has been reported yet.
		/// </summary>
		private long lastTimeClickSent = 0;
		private long lastTimeDblClickSent = 0;

		/// <summary>
		/// Tells single from double clicks by timing alone. Example: a click at T with no history
		/// is single and stores T; an up at T+2,000,000 ticks falls under 3,333,333, so it is
		/// double and stores that time; an up at T+2,500,000 is only 500,000 ticks after the
		/// double, below 1,000,000, so it is dropped entirely.
		/// </summary>
		private void OnDataGridMouseUp(object sender, MouseEventArgs e)
		{
			bool isDoubleClick = false;

			// This guard swallows the trailing release that follows a double click, so one double
			// click cannot also be reported as a new single.
			if (DateTime.Now.Ticks - lastTimeDblClickSent >= betweenMouseClickDifficultyIntervalSeconds)
			{
				// Determine if this is a double click
				if (DateTime.Now.Ticks - lastTimeClickSent < maximumTimeBetweenClicksSeconds)
					isDoubleClick = true;

				DataGrid c = sender as DataGrid;

				if (c != null)
				{
					// Supporting events
					try
					{
						int rowIndex = c.CurrentCell.RowNumber;
						int columnIndex = c.CurrentCell.ColumnNumber;

						DataTable table = GetTable(c as DataGrid);

						// Early returns happen before either timestamp is updated, so a click on
						// an out-of-range cell does not shift the timing of the next click.
						if (rowIndex < 0 || rowIndex >= table.Rows.Count || columnIndex < 0 || columnIndex >= table.Columns.Count)
							return;

						string cellName = string.Empty;

						if (table.Columns[columnIndex].ColumnName != null)
							cellName = table.Columns[columnIndex].ColumnName;

						string cellText = string.Empty;

						if (table.Rows[rowIndex][columnIndex] != null)
							cellText = table.Rows[rowIndex][columnIndex].ToString();

						if (isDoubleClick) // sending double click events flag out if this is a double click
						{
							ThrowEvent(Broker.GetIdFromObject(c), "GridCellDoubleClicked", rowIndex, columnIndex);
							// The double-click timestamp is set after ThrowEvent, so if ThrowEvent
							// throws, the catch skips the update and the dead time does not start.
							lastTimeDblClickSent = DateTime.Now.Ticks;
						}
						else // send single click event, if this was not a double click
						{
							ThrowEvent(Broker.GetIdFromObject(c), "GridCellClicked", rowIndex, columnIndex);
							// Only reported single clicks refresh lastTimeClickSent, so three
							// quick ups give single, double, then the third is dropped by the dead
							// time or treated as a fresh single.
							lastTimeClickSent = DateTime.Now.Ticks;
						}
					}
					catch { }
				}
			}
		}



		/// <summary>
		/// DataGrid counterpart of OnCurrentCellChanged, reporting GridCellSelected only when the
		/// current cell lies inside the bound table.
		/// </summary>
		private void OnDataGridCurrentCellChanged(object sender, EventArgs e)
		{
			DataGrid c = sender as DataGrid;

			if (c != null)
			{
				// Supporting events
				try
				{
					int rowIndex = c.CurrentCell.RowNumber;

					int columnIndex = c.CurrentCell.ColumnNumber;

					DataTable table = GetTable(c as DataGrid);
					if (rowIndex < 0 || rowIndex >= table.Rows.Count || columnIndex < 0 || columnIndex >= table.Columns.Count)
						return;

					string cellName = string.Empty;

					if (table.Columns[columnIndex].ColumnName != null)
						cellName = table.Columns[columnIndex].ColumnName;

					string cellText = string.Empty;

					if (table.Rows[rowIndex][columnIndex] != null)
						cellText = table.Rows[rowIndex][columnIndex].ToString();

					ThrowEvent(Broker.GetIdFromObject(c), "GridCellSelected", rowIndex, columnIndex);
				}
				catch { }
			}
		}
		#endregion

		#region Utility

		/// <summary>
		/// Resolves a DataGrid's binding to one DataTable: a table is used directly, a view gives
		/// its table, and a DataSet or DataViewManager counts only if it holds exactly one table.
		/// </summary>
		private DataTable GetTable(DataGrid dataGrid)
        {
            if (dataGrid == null)
                return null;

            if (dataGrid.DataSource == null)
                return null;

            // Order of checks does not matter for correctness here because these data types do not
            // derive from one another.
            if (dataGrid.DataSource is DataTable)
                return (DataTable)dataGrid.DataSource;

            if (dataGrid.DataSource is DataSet)
            {
                DataSet ds = (DataSet)dataGrid.DataSource;

                // With zero or several tables there is no single table to choose, so null is
                // returned and callers treat the grid as unbound.
                if (ds.Tables.Count == 1)
                    return ds.Tables[0];

                return null;
            }

            if (dataGrid.DataSource is DataView)
            {
                DataView dataView = (DataView)dataGrid.DataSource;
                // The underlying table keeps all rows; filtering and sort order live on the view,
                // which is why GetView exists alongside this.
                return dataView.Table;
            }

            if (dataGrid.DataSource is DataViewManager)
            {
                DataViewManager manager = (DataViewManager)dataGrid.DataSource;

                if (manager.DataSet.Tables.Count == 1)
                    return manager.DataSet.Tables[0];

                return null;
            }

            // Any other source, such as a list of objects, is unsupported and yields null.
            return null;
        }

		/// <summary>
		/// Returns the view whose row order the grid shows: the bound view, else the table's default view.
		/// </summary>
		private DataView GetView(DataGrid dataGrid)
		{
			// Going through GetTable first means GetView is null exactly when GetTable is, so
			// callers that null-check the table may index the view.
			DataTable table = GetTable(dataGrid);

			if (table == null)
				return null;

			if (dataGrid.DataSource is DataView)
				return (DataView)dataGrid.DataSource;

			// For a bound table or single-table DataSet the grid displays the table's DefaultView,
			// so its order matches what is on screen.
			return table.DefaultView;
		}
		
		/// <summary>
		/// Converts text to a value of the given type, returning true with the value, or false with
		/// a reason for the trace; conversion uses each type's TryParse with the current culture.
		/// </summary>
		private bool ConvertCellValue(Type cellDataType, string str, out object convertedValue, out string reason)
		{
			bool returnValue = false;
			reason = string.Empty;
			convertedValue = null;

			// Matching is by full type name, so Nullable<int> does not match "System.Int32" and
			// falls to the default case.
			switch (cellDataType.FullName)
			{
				case "System.Object":
				case "System.String":
					// Object and String columns take the text unchanged, including null and empty
					// strings.
					convertedValue = str;
					returnValue = true;
					break;

				case "System.Boolean":
					Boolean boolValue;
					// Boolean.TryParse accepts only "True" or "False" in any case, with
					// surrounding whitespace allowed; "1" or "yes" fail.
					if (Boolean.TryParse(str, out boolValue))
					{
						returnValue = true;
						convertedValue = boolValue;
					}
					break;

				case "System.Byte":
					byte byteValue;
					// Values outside 0 to 255, such as "256", fail to parse and leave the cell
					// unchanged.
					if (byte.TryParse(str, out byteValue))
					{
						returnValue = true;
						convertedValue = byteValue;
					}
					break;

				case "System.Char":
					char charValue;
					// char.TryParse needs a string of exactly one character; "ab" and "" both
					// fail.
					if (char.TryParse(str, out charValue))
					{
						returnValue = true;
						convertedValue = charValue;
					}
					break;

				case "System.DateTime":
					DateTime dt;
					// Date text is read with the current culture, so "03/04/2024" can become March
					// or April depending on that culture.
					if (DateTime.TryParse(str, out dt))
					{
						returnValue = true;
						convertedValue = dt;
					}
					break;

				case "System.Decimal":
					decimal decimalValue;
					// Decimal and floating parsing also follow the current culture's separators,
					// so "1,5" may parse as 1.5 in one culture and fail in another.
					if (decimal.TryParse(str, out decimalValue))
					{
						returnValue = true;
						convertedValue = decimalValue;
					}
					break;

				case "System.Double":
					double doubleValue;
					if (double.TryParse(str, out doubleValue))
					{
						returnValue = true;
						convertedValue = doubleValue;
					}
					break;

				case "System.Int16":
					Int16 int16Value;
					if (Int16.TryParse(str, out int16Value))
					{
						returnValue = true;
						convertedValue = int16Value;
					}
					break;

				case "System.Int32":
					Int32 int32Value;
					// Int32 rejects fractional text such as "4.2" and values beyond its range.
					if (Int32.TryParse(str, out int32Value))
					{
						returnValue = true;
						convertedValue = int32Value;
					}
					break;

				case "System.Int64":
					Int64 int64Value;
					if (Int64.TryParse(str, out int64Value))
					{
						returnValue = true;
						convertedValue = int64Value;
					}
					break;

				case "System.SByte":
					SByte sbyteValue;
					if (SByte.TryParse(str, out sbyteValue))
					{
						returnValue = true;
						convertedValue = sbyteValue;
					}
					break;

				case "System.Single":
					Single singleValue;
					if (Single.TryParse(str, out singleValue))
					{
						returnValue = true;
						convertedValue = singleValue;
					}
					break;

				case "System.TimeSpan":
					TimeSpan timeSpanValue;
					// TimeSpan text such as "1:30:00" parses to one hour thirty minutes.
					if (TimeSpan.TryParse(str, out timeSpanValue))
					{
						returnValue = true;
						convertedValue = timeSpanValue;
					}
					break;

				case "System.UInt16":
					UInt16 uint16Value;
					if (UInt16.TryParse(str, out uint16Value))
					{
						returnValue = true;
						convertedValue = uint16Value;
					}
					break;

				case "System.UInt32":
					UInt32 uint32Value;
					if (UInt32.TryParse(str, out uint32Value))
					{
						returnValue = true;
						convertedValue = uint32Value;
					}
					break;

				case "System.UInt64":
					UInt64 uint64Value;
					if (UInt64.TryParse(str, out uint64Value))
					{
						returnValue = true;
						convertedValue = uint64Value;
					}
					break;

				// Any type not listed gets a specific reason naming it, which also stops the
				// generic reason below from replacing it.
				default:
					reason = string.Format("Unhandled data type {0}", cellDataType.FullName);
					break;
			}

			// An empty reason after a failed conversion means a known type rejected the text, so a
			// generic message with the input and type is built.
			if (returnValue == false && reason.Equals(string.Empty))
			{
				reason = string.Format("DANA, FIX ERROR MSG (DataGridTranslator.cs):/n Invalid DataType Conversion: Unable to assign data '{0}' to ValueType {1}", str, cellDataType.FullName);
			}

			return returnValue;
		}

		/// <summary>
		/// Sends a mouse click to a datagrid cell.
		/// </summary>
		/// <param name="grid">DataGrid.</param>
		/// <param name="click">TranslatorClick.</param>
		/// <param name="row">Row of interest.</param>
		/// <param name="column">Column of interest.</param>
		/// <param name="reason">Log this reason out if returning false.</param>
		/// <returns>True if success; False If failure.</returns>
		private bool doClickCell(DataGridView grid, TranslatorClick click, int row, int column, out string reason)
		{
			// hack: do not use MethodInvoke. Invoking real DataGridView on form thread seems to be required for MS to behave as expected.
			bool ret = false;
			// Reason stays empty on success, so callers trace it only when false is returned.
			reason = string.Empty;
			// Arguments are in column, row order; cutOverflow false returns the full cell
			// rectangle even if part of it is scrolled out of view.
			Rectangle r = grid.GetCellDisplayRectangle(column, row, false);

			// check for click type we handle
			MouseButtons btn = MouseButtons.None;
			// Only the button matters after this switch; single and double variants share a button
			// and differ later in the invocation sequence.
			switch (click)
			{
				case TranslatorClick.LeftClick:
				case TranslatorClick.LeftDoubleClick:
					btn = MouseButtons.Left;
					break;
				case TranslatorClick.RightClick:
				case TranslatorClick.RightDoubleClick:
					btn = MouseButtons.Right;
					break;
				default:
					reason = string.Format("Unknown TranslatorClick: {0}", click);
					break;
			}

			if (btn != MouseButtons.None)
			{
				// The click point is the centre of the cell rectangle, so a cell at x 40, y 20,
				// width 100, height 22 is clicked at 90, 31; every synthetic call uses a click
				// count of 1.
				MouseEventArgs ea = new MouseEventArgs(btn, 1, r.Left + r.Width / 2, r.Top + r.Height / 2, 0);

				// hack: use CLR internals to simulate user input
				Type type = typeof(DataGridView);

				string mdName = "OnMouseDown";
				// OnMouseDown and the other three are protected instance members, which is why
				// NonPublic with Instance is needed to find them.
				MethodInfo onMouseDown = type.GetMethod(mdName, BindingFlags.NonPublic | BindingFlags.Instance);

				string muName = "OnMouseUp";
				MethodInfo onMouseUp = type.GetMethod(muName, BindingFlags.NonPublic | BindingFlags.Instance);

				string ocName = "OnClick";
				MethodInfo onClick = type.GetMethod(ocName, BindingFlags.NonPublic | BindingFlags.Instance);

				string odName = "OnDoubleClick";
				MethodInfo onDoubleClick = type.GetMethod(odName, BindingFlags.NonPublic | BindingFlags.Instance);

				// check results of GetMethod
				if (onMouseDown != null && onMouseUp != null && onClick != null && onDoubleClick != null)
				{

					// Invoke the methods
					onMouseDown.Invoke(grid, new object[] { ea });
					// Calls go down, click, up on the grid instance directly, so the grid's own
					// handlers, including CellClick, run as for a real click.
					onClick.Invoke(grid, new object[] { ea });
					onMouseUp.Invoke(grid, new object[] { ea });

					// if this is a double click, send a wait, then send the OnDoubleClick() event
					//	Mouse and grid are dependent on the results of MSwait(25) to see the real state of things. Note
					//	that these are internals, but the dependence on it is typically up to this granular time. Repeated
					//	experiments shows that for consumer click & double-click on controls in a testing tool, 25ms is
					//	required. Thus to be (very) safe, we go for 50ms wait for automated tools.
					if (click == TranslatorClick.LeftDoubleClick || click == TranslatorClick.RightDoubleClick)
					{
						// SPECIAL BEHAVIOR FOR DOUBLE CLICKS
						System.Threading.Thread.Sleep(50); // sleep for system to process mouse down, in prep for double click behavior

						// resend OnMouseDown()
						onMouseDown.Invoke(grid, new object[] { ea });

						// send OnDoubleClick()
						onDoubleClick.Invoke(grid, new object[] { ea });

						// resend OnMouseUp()
						onMouseUp.Invoke(grid, new object[] { ea });
					}
					// True only after every reflective call finished; an exception inside an
					// invoked method propagates to the caller rather than returning false.
					ret = true;
				}
				else
				{
					// Reached when any of the four methods is missing, and in that case no partial
					// sequence has been sent to the grid.
					reason = "Unable to query OnMouseDown or OnMouseUp";
				}
			}

			return ret;
		}

		#endregion
	}
}
