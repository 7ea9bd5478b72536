/*
 * Adds grid operations to a tree-view control by forwarding each call to the control's target,
 * cast to IGridTarget. Cells and rows can be addressed in three ways. The first is by zero-based
 * index. The second is by column header name, resolved through a name-to-index map that is rebuilt
 * from the target on each call. The third is by a filter expression, evaluated against a DataTable
 * snapshot of every cell whose first column holds the grid row index. Duplicate headers get _n
 * aliases so each column has a unique name in both the map and the snapshot. Grid cell events from
 * the target are relayed to subscribers asynchronously. Target subscriptions are made through the
 * Add/RemoveEventHandler callbacks and, for events that already have handlers, in RegisterEvents.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.GalsaZa.Controls;

/// <summary>
/// CnrControl is a (legacy) type-specific "recognition" className. Controls of this type will have
/// additional support for working with hierarchical tree structures (tree-views) as well as tables/grids.
/// </summary>
public class CnrControl : TreeView
{
	#region Properties

	#region RowCount

	/// <summary>
	/// Gets the number of rows currently in the grid.
	/// </summary>
	/// <value>The number of rows currently in the grid.</value>
	[Browsable(false)]
	[MemberVisibility(MemberVisibilityLevel.SAME_ASSEMBLY)]
	[Description("Gets the number of rows currently in the grid.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public int RowCount
	{
		get
		{
			// Each read asks the target afresh and nothing is cached, so the count reflects the
			// grid at the moment of the call.
			IGridTarget target = this.VerifyGridTarget();
			return target.RowCount;
		}
	} // property: RowCount

	#endregion RowCount

	#region ColumnCount

	/// <summary>
	/// Gets the number of columns currently in the grid.
	/// </summary>
	/// <value>The number of columns currently in the grid.</value>
	[Browsable(false)]
	[MemberVisibility(MemberVisibilityLevel.SAME_ASSEMBLY)]
	[Description("Gets the number of columns currently in the grid.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public int ColumnCount
	{
		get
		{
			// Read straight from the target on every access. It can differ from the number of
			// names in ColumnNameMap only if the target changes between calls.
			IGridTarget target = this.VerifyGridTarget();
			return target.ColumnCount;
		}
	} // property: ColumnCount

	#endregion ColumnCount

	#region ColumnHeaders

	/// <summary>
	/// Returns a collection containing the columns headers defined in this grid.
	/// </summary>
	/// <value>The columns to return.</value>
	/// <remarks>
	/// This property is readonly.
	/// </remarks>
	[Browsable(false)]
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Returns a collection containing the columns headers defined in this grid.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public string[] ColumnHeaders
	{
		get
		{
			// The map is rebuilt on every read, so the returned names reflect the current headers,
			// including aliases such as Name_1. These are exactly the keys the column-name
			// overloads accept.
			this.RebuildColumnNameMap();
			// The keys are copied into a new array, so the caller gets a snapshot that later
			// rebuilds of the shared map do not alter.
			return new List<string>(this.ColumnNameMap.Keys).ToArray();
		}
	} // property: Columns

	#endregion ColumnHeaders

	#region SelectedRow

	/// <summary>
	/// Returns the index of the selected row (the first row is index 0).
	/// </summary>
	/// <value>The index of the selected row.</value>
	[Browsable(false)]
	[MemberVisibility(MemberVisibilityLevel.SAME_ASSEMBLY)]
	[Description("Returns the index of the selected row (the first row is index 0).")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public int SelectedRow
	{
		get
		{
			// Passed through from the target unchanged. Whatever the target reports when nothing
			// is selected reaches the caller as is.
			IGridTarget target = this.VerifyGridTarget();
			return target.SelectedRow;
		}
	} // property: SelectedRow

	#endregion SelectedRow

	#region SelectedColumn

	/// <summary>
	/// Returns the index of the selected column (the first column is index 0).
	/// </summary>
	/// <value>The index of the selected column.</value>
	[Browsable(false)]
	[MemberVisibility(MemberVisibilityLevel.SAME_ASSEMBLY)]
	[Description("Returns the index of the selected column (the first column is index 0).")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public int SelectedColumn
	{
		get
		{
			// Passed through from the target unchanged, like SelectedRow.
			IGridTarget target = this.VerifyGridTarget();
			return target.SelectedColumn;
		}
	} // property: SelectedColumn

	#endregion SelectedColumn

	#region DataTable

	/// <summary>
	/// Returns a read-only Data Table containing the contents of the grid.
	/// </summary>
	/// <value>The data table representation of the grid.</value>
	/// <remarks>
	/// This property is readonly.  The first column of the table holds the row index.
	/// </remarks>
	[Browsable(false)]
	[MemberVisibility(MemberVisibilityLevel.SAME_ASSEMBLY)]
	[Description("Returns a read-only Data Table containing the contents of the grid.")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public virtual DataTable DataTable
	{
		get
		{
			IGridTarget target = this.VerifyGridTarget();
			// A new table is built on each read from the target's current cells. Edits to the
			// returned table never reach the grid, and every read costs one GetCellValue call per
			// cell.
			return this.CreateDataTable(target);
		}
	} // property: DataTable

	#endregion DataTable

	#region GridTarget [private]

	/// <summary>
	/// Gets the grid target for this control.
	/// </summary>
	/// <value>The control target as an <see cref="IGridTarget"/>.</value>
	private IGridTarget GridTarget
	{
		get
		{
			// The as cast yields null when the control target is not an IGridTarget. The event
			// wiring below uses this accessor directly, without a null check.
			return this.ControlTarget as IGridTarget;
		} // get
	} // property: GridTarget

	#endregion GridTarget [private]

	#region ColumnNameMap [protected]

	/// <summary>
	/// Backing field for ColumnNameMap. It maps each header name, or its _n alias, to its
	/// zero-based column index and is cleared and refilled by RebuildColumnNameMap.
	/// </summary>
	protected Dictionary<string, int> mColumnNameMap;

	/// <summary>
	/// Gets the column name map.
	/// </summary>
	/// <value>The column name map.</value>
	protected Dictionary<string, int> ColumnNameMap
	{
		get
		{
			// Lazy creation lets RebuildColumnNameMap and subclasses use the map without a
			// constructor step. The same instance is then kept and only cleared on later rebuilds.
			if (this.mColumnNameMap == null)
				this.mColumnNameMap = new Dictionary<string, int>();
			return this.mColumnNameMap;
		} // get
	} // property: ColumnNameMap

	#endregion ColumnNameMap [protected]

	#endregion Properties

	#region Methods

	#region GetCellValue

	/// <summary>
	/// Gets the value of the given cell.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.SAME_ASSEMBLY)]
	[Description("Gets the value of the given cell.")]
	public string GetCellValue(int row, int column)
	{
		// Row and column are passed to the target with no range check in this class, so
		// out-of-range handling is whatever the target does.
		IGridTarget target = this.VerifyGridTarget();
		return target.GetCellValue(row, column);
	} // method: GetCellValue

	/// <summary>
	/// Gets the value of the given cell.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.SAME_ASSEMBLY)]
	[Description("Gets the value of the given cell.")]
	public string GetCellValue(int row, string columnName)
	{
		IGridTarget target = this.VerifyGridTarget();
		// The map must be rebuilt before the lookup, or it would hold whatever headers the last
		// rebuild saw. An unknown name throws BaseApplicationException before the target is asked
		// for the cell.
		this.RebuildColumnNameMap();
		return target.GetCellValue(row, this.GetColumnIndexForName(columnName, true));
	} // method: GetCellValue

	/// <summary>
	/// Gets the value of cell in the first row that matches the given expression and column index.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.SAME_ASSEMBLY)]
	[Description("Gets the value of cell in the first row that matches the given expression and column index.")]
	public string GetCellValue(string expression, int column)
	{
		IGridTarget target = this.VerifyGridTarget();
		// FindRow snapshots the grid into a DataTable and evaluates the expression as a
		// DataTable.Select filter. It returns the Index value of the first match and throws
		// ExpressionMatchNotFoundException if nothing matches.
		int row = this.FindRow(target, expression);
		return target.GetCellValue(row, column);
	} // method: GetCellValue

	/// <summary>
	/// Gets the value of cell in the first row that matches the given expression and column name.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.SAME_ASSEMBLY)]
	[Description("Gets the value of cell in the first row that matches the given expression and column name.")]
	public string GetCellValue(string expression, string columnName)
	{
		IGridTarget target = this.VerifyGridTarget();
		int row = this.FindRow(target, expression);
		// The map is rebuilt again even though FindRow's snapshot already rebuilt it, so the
		// column lookup uses headers read after the row search.
		this.RebuildColumnNameMap();
		return target.GetCellValue(row, this.GetColumnIndexForName(columnName, true));
	} // method: GetCellValue

	#endregion GetCellValue

	#region SetCellValue

	/// <summary>
	/// Sets the value of the given cell.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Sets the value of the given cell.")]
	public virtual void SetCellValue(int row, int column, string value)
	{
		IGridTarget target = this.VerifyGridTarget();
		// The value string is handed to the target as given. Any conversion or validation happens
		// there.
		target.SetCellValue(row, column, value);
	} // method: SetCellValue

	/// <summary>
	/// Sets the value of the given cell.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Sets the value of the given cell.")]
	public virtual void SetCellValue(int row, string columnName, string value)
	{
		IGridTarget target = this.VerifyGridTarget();
		this.RebuildColumnNameMap();
		// Name resolution works as in the GetCellValue name overloads: rebuild the map, then look
		// up the name, throwing if it is absent.
		target.SetCellValue(row, this.GetColumnIndexForName(columnName, true), value);
	} // method: SetCellValue

	/// <summary>
	/// Set the value of cell in the first row that matches the given expression and column index.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Set the value of cell in the first row that matches the given expression and column index.")]
	public virtual void SetCellValue(string expression, int column, string value)
	{
		IGridTarget target = this.VerifyGridTarget();
		// Only the first matching row is written. Other rows that satisfy the expression are left
		// unchanged.
		int row = this.FindRow(target, expression);
		target.SetCellValue(row, column, value);
	} // method: SetCellValue

	/// <summary>
	/// Set the value of cell in the first row that matches the given expression and column name.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Set the value of cell in the first row that matches the given expression and column name.")]
	public virtual void SetCellValue(string expression, string columnName, string value)
	{
		IGridTarget target = this.VerifyGridTarget();
		int row = this.FindRow(target, expression);
		this.RebuildColumnNameMap();
		// The row is found before the map is rebuilt, so a bad expression throws
		// ExpressionMatchNotFoundException before a bad column name is noticed.
		target.SetCellValue(row, this.GetColumnIndexForName(columnName, true), value);
	} // method: SetCellValue

	#endregion SetCellValue

	#region ClickCell

	/// <summary>
	/// Clicks the given cell.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.SAME_ASSEMBLY)]
	[Description("Clicks the given cell.")]
	public void ClickCell(int row, int column)
	{
		IGridTarget target = this.VerifyGridTarget();
		// Indexes go straight to the target. This overload does no name or expression resolution.
		target.ClickCell(row, column);
	} // method: ClickCell

	/// <summary>
	/// Clicks the given cell.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.SAME_ASSEMBLY)]
	[Description("Clicks the given cell.")]
	public void ClickCell(int row, string columnName)
	{
		IGridTarget target = this.VerifyGridTarget();
		this.RebuildColumnNameMap();
		// The name is resolved through the freshly rebuilt map, so duplicate headers must be
		// addressed by their alias, such as Name_1.
		target.ClickCell(row, this.GetColumnIndexForName(columnName, true));
	} // method: ClickCell

	/// <summary>
	/// Clicks the cell in the first row that matches the given expression and column index.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.SAME_ASSEMBLY)]
	[Description("Clicks the cell in the first row that matches the given expression and column index.")]
	public void ClickCell(string expression, int column)
	{
		IGridTarget target = this.VerifyGridTarget();
		int row = this.FindRow(target, expression);
		// The click lands on the first matching row only. Use FindRows to reach every match.
		target.ClickCell(row, column);
	} // method: ClickCell

	/// <summary>
	/// Clicks the cell in the first row that matches the given expression and column name.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.SAME_ASSEMBLY)]
	[Description("Clicks the cell in the first row that matches the given expression and column name.")]
	public void ClickCell(string expression, string columnName)
	{
		IGridTarget target = this.VerifyGridTarget();
		int row = this.FindRow(target, expression);
		this.RebuildColumnNameMap();
		target.ClickCell(row, this.GetColumnIndexForName(columnName, true));
	} // method: ClickCell

	#endregion ClickCell

	#region DoubleClickCell

	/// <summary>
	/// Double-clicks the given cell.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Double-clicks the given cell.")]
	public void DoubleClickCell(int row, int column)
	{
		// Only the overloads that take a row index write this verbose trace. The expression
		// overloads reach the target without one.
		Diagnostic.TraceVerbose($"CnrControl.DoubleClickCell: row={row}, column={column}");
		IGridTarget target = this.VerifyGridTarget();
		target.DoubleClickCell(row, column);
	} // method: DoubleClickCell

	/// <summary>
	/// Double-clicks the given cell.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Double-clicks the given cell.")]
	public void DoubleClickCell(int row, string columnName)
	{
		Diagnostic.TraceVerbose($"CnrControl.DoubleClickCell: row={row}, columnName={columnName}");
		IGridTarget target = this.VerifyGridTarget();
		this.RebuildColumnNameMap();
		// The trace records the name as passed, before it is resolved to an index.
		target.DoubleClickCell(row, this.GetColumnIndexForName(columnName, true));
	} // method: DoubleClickCell

	/// <summary>
	/// Double-clicks the cell in the first row that matches the given expression and column index.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Double-clicks the cell in the first row that matches the given expression and column name.")]
	public void DoubleClickCell(string expression, int column)
	{
		IGridTarget target = this.VerifyGridTarget();
		int row = this.FindRow(target, expression);
		// The row comes from the snapshot taken inside FindRow. If the grid changes between that
		// snapshot and this call, the index refers to the grid as it was when searched.
		target.DoubleClickCell(row, column);
	} // method: DoubleClickCell

	/// <summary>
	/// Double-clicks the cell in the first row that matches the given expression and column name.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Double-clicks the cell in the first row that matches the given expression and column name.")]
	public void DoubleClickCell(string expression, string columnName)
	{
		IGridTarget target = this.VerifyGridTarget();
		int row = this.FindRow(target, expression);
		this.RebuildColumnNameMap();
		target.DoubleClickCell(row, this.GetColumnIndexForName(columnName, true));
	} // method: DoubleClickCell

	#endregion DoubleClickCell

	#region SelectCell

	/// <summary>
	/// Selects the given cell.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Selects the given cell.")]
	public virtual void SelectCell(int row, int column)
	{
		IGridTarget target = this.VerifyGridTarget();
		// Selection is performed by the target. This class keeps no selection state of its own.
		target.SelectCell(row, column);
	} // method: SelectCell

	/// <summary>
	/// Selects the given cell.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Selects the given cell.")]
	public virtual void SelectCell(int row, string columnName)
	{
		IGridTarget target = this.VerifyGridTarget();
		this.RebuildColumnNameMap();
		target.SelectCell(row, this.GetColumnIndexForName(columnName, true));
	} // method: SelectCell

	/// <summary>
	/// Selects the cell in the first row that matches the given expression and column index.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Selects the cell in the first row that matches the given expression and column index.")]
	public virtual void SelectCell(string expression, int column)
	{
		IGridTarget target = this.VerifyGridTarget();
		int row = this.FindRow(target, expression);
		// Only the first row matching the expression is selected.
		target.SelectCell(row, column);
	} // method: SelectCell

	/// <summary>
	/// Selects the cell in the first row that matches the given expression and column name.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Selects the cell in the first row that matches the given expression and column name.")]
	public virtual void SelectCell(string expression, string columnName)
	{
		IGridTarget target = this.VerifyGridTarget();
		int row = this.FindRow(target, expression);
		this.RebuildColumnNameMap();
		target.SelectCell(row, this.GetColumnIndexForName(columnName, true));
	} // method: SelectCell

	#endregion SelectCell

	#region SelectRow

	/// <summary>
	/// Selects or unselects the given row.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Selects or unselects the given row.")]
	public virtual void SelectRow(int row, bool value)
	{
		IGridTarget target = this.VerifyGridTarget();
		// Passing false unselects the row. The flag reaches the target as given.
		target.SelectRow(row, value);
	} // method: SelectRow

	/// <summary>
	/// Selects or unselects the rows that match the given expression.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Selects or unselects the rows that match the given expression.")]
	public virtual void SelectRow(string expression, bool value)
	{
		IGridTarget target = this.VerifyGridTarget();
		// The snapshot table is disposed when the block ends. It exists only to evaluate the
		// filter.
		using (DataTable table = this.CreateDataTable(target))
		{
			// Unlike FindRows, an expression matching nothing is not an error here: the loop
			// simply runs zero times. Every matching row is affected, not just the first.
			DataRow[] matches = table.Select(expression);
			foreach (DataRow row in matches)
			{
				// Column 0 of the snapshot is the int Index column, so this unboxes the grid row
				// number. For example, matches with Index 2 and 5 lead to SelectRow(2, value) and
				// SelectRow(5, value).
				target.SelectRow((int)row.ItemArray[0], value);
			} // foreach: DataRow row in matches
		}
	} // method: SelectRow

	#endregion SelectRow

	#region SelectColumn

	/// <summary>
	/// Selects or unselects the given column.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Selects or unselects the given column.")]
	public virtual void SelectColumn(int column, bool value)
	{
		IGridTarget target = this.VerifyGridTarget();
		target.SelectColumn(column, value);
	} // method: SelectColumn

	/// <summary>
	/// Selects or unselects the given column.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Selects or unselects the given column.")]
	public virtual void SelectColumn(string columnName, bool value)
	{
		IGridTarget target = this.VerifyGridTarget();
		this.RebuildColumnNameMap();
		// An unknown column name throws BaseApplicationException before the target is touched.
		target.SelectColumn(this.GetColumnIndexForName(columnName, true), value);
	} // method: SelectColumn

	#endregion SelectColumn

	#region EnsureVisible

	/// <summary>
	/// Scrolls until the given cell is visible.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Scrolls until the given cell is visible.")]
	public void EnsureVisible(int row, int column)
	{
		IGridTarget target = this.VerifyGridTarget();
		// Scrolling is left to the target. The indexes are not checked in this class.
		target.EnsureVisible(row, column);
	} // method: EnsureVisible

	/// <summary>
	/// Scrolls until the given cell is visible.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Scrolls until the given cell is visible.")]
	public void EnsureVisible(int row, string columnName)
	{
		IGridTarget target = this.VerifyGridTarget();
		this.RebuildColumnNameMap();
		target.EnsureVisible(row, this.GetColumnIndexForName(columnName, true));
	} // method: EnsureVisible
	#endregion EnsureVisible

	#region Find

	/// <summary>
	/// Scrolls the cell in the first row that matches the given expression and column index is visible.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Scrolls the cell in the first row that matches the given expression and column index is visible.")]
	public void EnsureVisible(string expression, int column)
	{
		IGridTarget target = this.VerifyGridTarget();
		int row = this.FindRow(target, expression);
		// The first matching row is scrolled into view. Other matches are ignored.
		target.EnsureVisible(row, column);
	} // method: EnsureVisible

	/// <summary>
	/// Scrolls the cell in the first row that matches the given expression and column name is visible.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Scrolls the cell in the first row that matches the given expression and column name is visible.")]
	public void EnsureVisible(string expression, string columnName)
	{
		IGridTarget target = this.VerifyGridTarget();
		int row = this.FindRow(target, expression);
		this.RebuildColumnNameMap();
		target.EnsureVisible(row, this.GetColumnIndexForName(columnName, true));
	} // method: EnsureVisible

	/// <summary>
	/// Searches the given column for the given value. The index of the first row where a match is found is returned.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Searches the given column for the given value. The index of the first row where a match is found is returned.")]
	public int FindRow(int column, string value)
	{
		IGridTarget target = this.VerifyGridTarget();

		// RowCount is read from the target on every pass. With zero rows the loop is skipped and
		// the not-found exception follows at once.
		for (int row = 0; row < target.RowCount; row++)
		{
			// string.Equals is an exact, case-sensitive ordinal match. For cells Apple, apple,
			// Apple in rows 0 to 2, FindRow(1, "Apple") returns 0 because the first exact match
			// wins.
			if (target.GetCellValue(row, column).Equals(value))
				return row;
		} // for each: row
		// column.ToString() is appended right after "Column", so searching column 2 for foo yields
		// the text "Column2 = foo".
		throw new ExpressionMatchNotFoundException(this, "Column" + column.ToString() + " = " + value);
	} // method: Find

	/// <summary>
	/// Searches the given column for the given value. The index of the first row where a match is found is returned.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Searches the given column for the given value. The index of the first row where a match is found is returned.")]
	public int FindRow(string columnName, string value)
	{
		IGridTarget target = this.VerifyGridTarget();
		this.RebuildColumnNameMap();
		// Resolving the name first means an unknown column throws BaseApplicationException before
		// any row is scanned.
		int column = this.GetColumnIndexForName(columnName, true);

		for (int row = 0; row < target.RowCount; row++)
		{
			if (target.GetCellValue(row, column).Equals(value))
				return row;
		} // for each: row
		// Here the message uses the name as given, for example "Status = Open".
		throw new ExpressionMatchNotFoundException(this, columnName + " = " + value);
	} // method: Find

	/// <summary>
	/// Searches the table for the first row that matches the expression.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Searches the table for the first row that matches the expression.")]
	public int FindRow(string expression)
	{
		IGridTarget target = this.VerifyGridTarget();
		// Shares the protected FindRow with the expression overloads, so this call has the same
		// first-match and throw-on-none behaviour.
		return this.FindRow(target, expression);
	} // method: FindRow

	/// <summary>
	/// Returns a list of row indexes that match the given expression.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
	[Description("Returns a list of row indexes that match the given expression.")]
	public int[] FindRows(string expression)
	{
		IGridTarget target = this.VerifyGridTarget();
		using (DataTable table = this.CreateDataTable(target))
		{
			// The filter runs over the snapshot's columns: Index plus one string column per header
			// name or alias.
			DataRow[] matches = table.Select(expression);
			// No match is reported by throwing rather than by returning an empty array, so callers
			// must catch ExpressionMatchNotFoundException.
			if (matches.Length == 0)
			{
				throw new ExpressionMatchNotFoundException(this, expression);
			} // if: there are no matches

			int[] rows = new int[matches.Length];
			for (int i = 0; i < rows.Length; i++)
			{
				// Each match's Index value maps it back to a grid row. The array has one entry per
				// matching snapshot row.
				rows[i] = (int)matches[i].ItemArray[0];
			} // for each: DataRow row in matches

			return rows;
		}
	} // method: FindRows

	#endregion Find

	#region VerifyGridTarget

	/// <summary>
	/// Verifies the Grid target.
	/// </summary>
	protected virtual IGridTarget VerifyGridTarget()
	{
		// If the verified target does not implement IGridTarget, the as cast returns null instead
		// of throwing. Every caller in this class uses the result as it comes back.
		IGridTarget target = base.VerifyTarget() as IGridTarget;
		return target;
	} // method: VerifyGridTarget

	#endregion VerifyGridTarget

	/// <summary>
	/// Finds the row.
	/// </summary>
	protected int FindRow(IGridTarget target, string expression)
	{
		// -1 marks "no match". After the using block has disposed the snapshot, a single check can
		// raise the not-found exception.
		int row = -1;
		using (DataTable table = this.CreateDataTable(target))
		{
			// The expression uses DataTable filter syntax over the snapshot. Name = 'Bob' and
			// Index > 3 both work, and a column name with spaces must be written in brackets, such
			// as [First Name].
			DataRow[] matches = table.Select(expression);
			if (matches.Length != 0)
			{
				// Only the first element of the array Select returns is used. For example, Name =
				// 'Bob' matching a single snapshot row whose Index is 4 gives grid row 4.
				row = (int)matches[0].ItemArray[0];
			} // if: there are matches
		}

		if (row < 0)
		{
			throw new ExpressionMatchNotFoundException(this, expression);
		} // if: not found
		return row;
	} // method: FindRow

	#region RegisterEvents

	/// <summary>
	/// Registers for event notification.
	/// </summary>
	protected override void RegisterEvents()
	{
		// Base registration runs first. After that, a target event is hooked only when this
		// control's event already has handlers in Events, so an event nobody listens to gets no
		// target subscription.
		base.RegisterEvents();
		EventHandlerList events = this.Events;

		// GridCellClicked
		if (events[CnrControl.GridCellClickedEvent] != null)
			this.GridTarget.GridCellClicked += new GridTargetEventHandler(this.OnGridCellClicked);

		// GridCellDoubleClicked
		if (events[CnrControl.GridCellDoubleClickedEvent] != null)
			this.GridTarget.GridCellDoubleClicked += new GridTargetEventHandler(this.OnGridCellDoubleClicked);

		// GridCellSelected
		if (events[CnrControl.GridCellSelectedEvent] != null)
			this.GridTarget.GridCellSelected += new GridTargetEventHandler(this.OnGridCellSelected);
	} // method: RegisterEvents

	/// <summary>
	/// Unregisters for event notification.
	/// </summary>
	protected override void UnregisterEvents()
	{
		// Mirror of RegisterEvents. Unhooking with a freshly created delegate works because
		// delegate equality compares the target object and the method, so it removes the delegate
		// added earlier.
		base.UnregisterEvents();
		EventHandlerList events = this.Events;

		// GridCellClicked
		if (events[CnrControl.GridCellClickedEvent] != null)
			this.GridTarget.GridCellClicked -= new GridTargetEventHandler(this.OnGridCellClicked);

		// GridCellDoubleClicked
		if (events[CnrControl.GridCellDoubleClickedEvent] != null)
			this.GridTarget.GridCellDoubleClicked -= new GridTargetEventHandler(this.OnGridCellDoubleClicked);

		// GridCellSelected
		if (events[CnrControl.GridCellSelectedEvent] != null)
			this.GridTarget.GridCellSelected -= new GridTargetEventHandler(this.OnGridCellSelected);
	} // method: UnregisterEvents

	/// <summary>
	/// Called when [grid cell clicked].
	/// </summary>
	protected void OnGridCellClicked(object sender, GridEventArgs args)
	{
		// The target's args are forwarded unchanged under this control's event key.
		// FireEventAsynchronously decides how and when subscribers run.
		this.FireEventAsynchronously(CnrControl.GridCellClickedEvent, args);
	} // method: OnGridCellClicked

	/// <summary>
	/// Called when [grid cell double clicked].
	/// </summary>
	protected void OnGridCellDoubleClicked(object sender, GridEventArgs args)
	{
		// Same relay as OnGridCellClicked, under the double-click key.
		this.FireEventAsynchronously(CnrControl.GridCellDoubleClickedEvent, args);
	} // method: OnGridCellDoubleClicked

	/// <summary>
	/// Called when [grid cell selected].
	/// </summary>
	protected void OnGridCellSelected(object sender, GridEventArgs args)
	{
		// Same relay as OnGridCellClicked, under the selection key.
		this.FireEventAsynchronously(CnrControl.GridCellSelectedEvent, args);
	} // method: OnGridCellSelected

	#endregion RegisterEvents

	/// <summary>
	/// Creates the data table.
	/// </summary>
	/// <returns></returns>
	protected virtual DataTable CreateDataTable(IGridTarget gridTarget)
	{
		// create the table
		var table = new DataTable(this.Name);

		// precache
		int columnCount = gridTarget.ColumnCount;
		// Both counts are read once, before the columns are built. Rows 0 to rowCount-1 and cells
		// 0 to columnCount-1 are then read by index, and each value goes into slot ci + 1 because
		// slot 0 holds the row number.
		int rowCount = gridTarget.RowCount;

		// create the columns
		table.Columns.Add("Index", typeof(int));

		// Column names come from the rebuilt map, so duplicate headers become distinct columns
		// such as Name and Name_1. DataTable rejects duplicate column names.
		this.RebuildColumnNameMap();

		foreach (string columnName in this.ColumnNameMap.Keys)
		{
			// Every grid column is typed string, so filter comparisons on them are string
			// comparisons. Only Index is numeric and supports comparisons like Index >= 10.
			table.Columns.Add(columnName, typeof(string));
		} // for each: column in Columns

		// load the contents
		for (int row = 0; row < rowCount; row++)
		{
			// setup the empty row, r
			object[] r = new object[table.Columns.Count];

			// add the row number first
			r[0] = row;

			// for each column, ci
			for (int ci = 0; ci < columnCount; ci++)
			{
				// set the value
				r[ci + 1] = gridTarget.GetCellValue(row, ci);
			} // for each: column ci

			// add the new row
			table.Rows.Add(r);
		} // for each row

		// The caller owns the returned table. The internal callers dispose it with using, while
		// the DataTable property hands it on to its caller.
		return table;
	} // method: CreateDataTable

	/// <summary>
	/// Rebuilds the column name map using the column names returned by the grid target.
	/// </summary>
	/// <remarks>
	/// Tried to make this method as flexible & error-proof as possible, this may have a performance impact for grids
	/// that have many columns and are refreshing often.
	/// </remarks>
	protected virtual void RebuildColumnNameMap()
	{
		// Headers are read from the target on every call and nothing is cached between calls. This
		// keeps names current at the cost of one GetColumnHeader call per column.
		IGridTarget target = VerifyGridTarget();

		// Clearing first drops the names of columns that no longer exist, so a stale name cannot
		// resolve to an old index.
		ColumnNameMap.Clear();
		int columnsCount = target.ColumnCount;
		for (int i = 0; i < columnsCount; i++)
		{
			// A null header would make ContainsKey throw ArgumentNullException, because Dictionary
			// does not accept null keys.
			string header = target.GetColumnHeader(i);
			if (ColumnNameMap.ContainsKey(header)) 
			{
				// Add the column with a numeric '_n' suffix
				string name = header;
				// The counter restarts at 1 for each duplicate, and the loop skips suffixes
				// already taken. Headers Name, Name, Name map to Name→0, Name_1→1 and Name_2→2;
				// the third tries Name, then Name_1, and settles on Name_2.
				int suffixCounter = 1;
				while (ColumnNameMap.ContainsKey(name))
					name = $"{header}_{suffixCounter++}";

				// The chosen alias is written to the trace, so the name needed to address a
				// duplicate column can be found there.
				Diagnostic.TraceInfo(TraceCategory.WINDOWS, Adapter, this,
					$"Grid.RebuildColumnNameMap: Column {i} with name {header} is a duplicate of at least one other column.  Aliasing to {name}");
				// The alias maps to the real column index i, so operations by alias reach the
				// duplicate column and not the first one with that header.
				ColumnNameMap[name] = i;
			} else
				ColumnNameMap[header] = i;
		} // for each: column
	} // method: RebuildColumnNameMap

	/// <summary>
	/// Retrieves the index of the given column name from the ColumnNameMap.
	/// </summary>
	protected int GetColumnIndexForName(string name, bool exceptIfNotFound)
	{
		// The lookup uses Dictionary's default string comparer, so the name must match the header
		// or alias case-sensitively. With exceptIfNotFound false it returns -1, though every
		// caller here passes true.
		if (!ColumnNameMap.ContainsKey(name))
			if (exceptIfNotFound)
				throw new BaseApplicationException($"Column name {name} not found");
			else
				return -1;

		return ColumnNameMap[name];
	} // method: GetColumnIndexForName

	#endregion Methods

	/// <summary>
	/// Fires when a cell is clicked with the mouse.  This event is fired asynchronously.
	/// </summary>
	[ExpeditorPropertyDefinition("GridCellClick", ValueSource.EventArgs, "Row,Column", ValueSetTechnique.NONE, "")]
	[Description("Fires when a cell is clicked with the mouse.")]
	public event GridTargetEventHandler GridCellClicked
	{
		add
		{
			// AddEventHandler is given a callback that subscribes OnGridCellClicked to the
			// target's event. When that callback runs is decided inside AddEventHandler;
			// RegisterEvents makes the same hookup for handlers already present.
			this.AddEventHandler(CnrControl.GridCellClickedEvent, value, delegate ()
			{
				this.GridTarget.GridCellClicked += new GridTargetEventHandler(this.OnGridCellClicked);
	}
			);
		} // add
		remove
		{
			// The matching callback unsubscribes from the target. A new delegate instance still
			// removes the earlier one through delegate equality.
			this.RemoveEventHandler(CnrControl.GridCellClickedEvent, value, delegate ()
			{
				this.GridTarget.GridCellClicked -= new GridTargetEventHandler(this.OnGridCellClicked);
	}
			);
		} // remove

	} // event: GridCellClicked

	/// <summary>
	/// Fires when a cell is double-clicked with the mouse.  This event is fired asynchronously.
	/// </summary>
	[ExpeditorPropertyDefinition("GridCellDoubleClick", ValueSource.EventArgs, "Row,Column", ValueSetTechnique.NONE, "")]
	[Description("Fires when a cell is double-clicked with the mouse.")]
	public event GridTargetEventHandler GridCellDoubleClicked
	{
		add
		{
			// Same pattern as GridCellClicked, routing the target's double-click event through
			// OnGridCellDoubleClicked.
			this.AddEventHandler(CnrControl.GridCellDoubleClickedEvent, value, delegate ()
			{
				this.GridTarget.GridCellDoubleClicked += new GridTargetEventHandler(this.OnGridCellDoubleClicked);
	}
			);
		} // add
		remove
		{
			// Unsubscribes the double-click relay through RemoveEventHandler's callback, in the
			// same way GridCellClicked does.
			this.RemoveEventHandler(CnrControl.GridCellDoubleClickedEvent, value, delegate ()
			{
				this.GridTarget.GridCellDoubleClicked -= new GridTargetEventHandler(this.OnGridCellDoubleClicked);
	}
			);
		} // remove
	} // event: GridCellDoubleClicked

	/// <summary>
	/// Fires when a cell selected with the mouse or keyboard.  This event is fired asynchronously.
	/// </summary>
	[ExpeditorPropertyDefinition("GridCellSelect", ValueSource.EventArgs, "Row,Column", ValueSetTechnique.NONE, "")]
	[Description("Fires when a cell selected with the mouse or keyboard.")]
	public event GridTargetEventHandler GridCellSelected
	{
		add
		{
			// Same pattern as GridCellClicked, routing the target's selection event through
			// OnGridCellSelected.
			this.AddEventHandler(CnrControl.GridCellSelectedEvent, value, delegate ()
			{
				this.GridTarget.GridCellSelected += new GridTargetEventHandler(this.OnGridCellSelected);
	}
			);
		} // add
		remove
		{
			// Unsubscribes the selection relay through RemoveEventHandler's callback, mirroring
			// the add accessor.
			this.RemoveEventHandler(CnrControl.GridCellSelectedEvent, value, delegate ()
			{
				this.GridTarget.GridCellSelected -= new GridTargetEventHandler(this.OnGridCellSelected);
	}
			);
		} // remove
	} // event: GridCellSelected

	#region EventKeys

	/// <summary>
	/// GridCellClicked event key.
	/// </summary>
	[EventName("GridCellClicked")]
	protected static readonly object GridCellClickedEvent = new object();

	/// <summary>
	/// GridCellDoubleClicked event key.
	/// </summary>
	[EventName("GridCellDoubleClicked")]
	protected static readonly object GridCellDoubleClickedEvent = new object();

	/// <summary>
	/// GridCellSelected event key.
	/// </summary>
	[EventName("GridCellSelected")]
	protected static readonly object GridCellSelectedEvent = new object();

	#endregion EventKeys
} // class: CnrControl
