using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.SAP.Controls
{
	/// <summary>
	/// A .Net wrapper for a SAP GUI visual Grid.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.DataGridView)), ToolboxItem(false)]
	public class SapGrid : SapControl
	{
		#region Public Properties

		/// <summary>
		/// Gets the number of rows currently in the grid.
		/// </summary>
		/// <include file="_docs.xml" path="docs/properties/*[@name='RowCount']/*"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.User), Description("Gets the number of rows currently in the grid.")]
		public int RowCount
		{
			get
			{
				var target = VerifySapGridTarget();
				return target.RowCount;
			} //get
		} //RowCount

		/// <summary>
		/// Gets the number of columns currently in the grid.
		/// </summary>
		/// <include file="_docs.xml" path="docs/properties/*[@name='ColumnCount']/*"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.User), Description("Gets the number of columns currently in the grid.")]
		public int ColumnCount
		{
			get
			{
				var target = VerifySapGridTarget();
				return target.ColumnCount;
			} //get
		} //ColumnCount

		/// <summary>
		/// Returns a collection containing the columns headers defined in this grid.
		/// </summary>
		/// <include file="_docs.xml" path="docs/properties/*[@name='ColumnHeaders']/*"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Framework), Description("Returns a collection containing the columns headers defined in this grid.")]
		public string[] ColumnHeaders
		{
			get
			{
				var target = VerifySapGridTarget();
				// The array is sized from a single ColumnCount read, so a grid with no columns
				// yields an empty array.
				var columnHeaders = new string[target.ColumnCount];
				for (int i = 0; i < columnHeaders.Length; i++)
					columnHeaders[i] = target.GetColumnHeader(i);
				return columnHeaders;
			} //get
		} //ColumnHeaders

		/// <summary>
		/// Returns the index of the selected row (the first row is index 0).
		/// </summary>
		/// <include file="_docs.xml" path="docs/properties/*[@name='SelectedRow']/*"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.User), Description("Returns the index of the selected row (the first row is index 0).")]
		public int SelectedRow
		{
			get
			{
				var target = VerifySapGridTarget();
				return target.SelectedRow;
			} //get
		} //SelectedRow

		/// <summary>
		/// Returns the index of the selected column (the first column is index 0).
		/// </summary>
		/// <include file="_docs.xml" path="docs/properties/*[@name='SelectedColumn']/*"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.User), Description("Returns the index of the selected column (the first column is index 0).")]
		public int SelectedColumn
		{
			get
			{
				var target = VerifySapGridTarget();
				return target.SelectedColumn;
			} //get
		} //SelectedColumn

		/// <summary>
		/// Returns a read-only Data Table containing the contents of the grid.
		/// </summary>
		/// <include file="_docs.xml" path="docs/properties/*[@name='DataTable']/*"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.User), Description("Returns a read-only Data Table containing the contents of the grid.")]
		public virtual DataTable DataTable
		{
			get
			{
				var target = VerifySapGridTarget();
				// Each read builds a new table from the grid. The caller owns it and should
				// dispose it, and edits to it never reach the grid.
				return CreateDataTable(target);
			} //get
		} //DataTable

		/// <summary>
		/// Gets the current control target as an <see cref="IGridTarget"/> interface.
		/// </summary>
		private IGridTarget GridTarget
		{
			get
			{
				// Reads ControlTarget without VerifyTarget. It is used only to attach and detach
				// target events.
				return ControlTarget as IGridTarget;
			} //get
		} //GridTarget

		#endregion

		#region Grid-Specific Methods and Properties

		/// <summary>
		/// Gets the value of the given cell.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='GetCellValue101']/*"/>
		[MemberVisibility(MemberVisibilityLevel.User), Description("Gets the value of the given cell.")]
		public string GetCellValue(int row, int column)
		{
			var target = VerifySapGridTarget();
			return target.GetCellValue(row, column);
		} //GetCellValue

		/// <summary>
		/// Gets the value of the given cell.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='GetCellValue102']/*"/>
		[MemberVisibility(MemberVisibilityLevel.User), Description("Gets the value of the given cell.")]
		public string GetCellValue(int row, string columnName)
		{
			var target = VerifySapGridTarget();
			return target.GetCellValue(row, target.GetColumnIndexByHeader(columnName));
		} //GetCellValue

		/// <summary>
		/// Gets the value of cell in the first row that matches the given expression and column index.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='GetCellValue103']/*"/>
		[MemberVisibility(MemberVisibilityLevel.User), Description("Gets the value of cell in the first row that matches the given expression and column index.")]
		public string GetCellValue(string expression, int column)
		{
			var target = VerifySapGridTarget();
			// The index comes from a snapshot taken inside FindRow, so it refers to the grid as it
			// was then. The cell read uses it even if rows changed in between.
			int nRow = FindRow(target, expression);
			return target.GetCellValue(nRow, column);
		} //GetCellValue

		/// <summary>
		/// Gets the value of cell in the first row that matches the given expression and column name.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='GetCellValue104']/*"/>
		[MemberVisibility(MemberVisibilityLevel.User), Description("Gets the value of cell in the first row that matches the given expression and column name.")]
		public string GetCellValue(string expression, string columnName)
		{
			var target = VerifySapGridTarget();
			int nRow = FindRow(target, expression);
			return target.GetCellValue(nRow, target.GetColumnIndexByHeader(columnName));
		} //GetCellValue

		/// <summary>
		/// Sets the value of the given cell.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='SetCellValue201']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Sets the value of the given cell.")]
		public virtual void SetCellValue(int row, int column, string value)
		{
			var target = VerifySapGridTarget();
			target.SetCellValue(row, column, value);
		} //SetCellValue

		/// <summary>
		/// Sets the value of the given cell.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='SetCellValue202']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Sets the value of the given cell.")]
		public virtual void SetCellValue(int row, string columnName, string value)
		{
			var target = VerifySapGridTarget();
			target.SetCellValue(row, target.GetColumnIndexByHeader(columnName), value);
		} //SetCellValue

		/// <summary>
		/// Set the value of cell in the first row that matches the given expression and column index.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='SetCellValue203']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Set the value of cell in the first row that matches the given expression and column index.")]
		public virtual void SetCellValue(string expression, int column, string value)
		{
			var target = VerifySapGridTarget();
			// The row is located by snapshot first; the value is then written to the live grid at
			// that index.
			int nRow = FindRow(target, expression);
			target.SetCellValue(nRow, column, value);
		} //SetCellValue

		/// <summary>
		/// Set the value of cell in the first row that matches the given expression and column name.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='SetCellValue204']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Set the value of cell in the first row that matches the given expression and column name.")]
		public virtual void SetCellValue(string expression, string columnName, string value)
		{
			var target = VerifySapGridTarget();
			int nRow = FindRow(target, expression);
			target.SetCellValue(nRow, target.GetColumnIndexByHeader(columnName), value);
		} //SetCellValue

		/// <summary>
		/// Clicks the given cell.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='ClickCell301']/*"/>
		[MemberVisibility(MemberVisibilityLevel.User), Description("Clicks the given cell.")]
		public void ClickCell(int row, int column)
		{
			var target = VerifySapGridTarget();
			target.ClickCell(row, column);
		} //ClickCell

		/// <summary>
		/// Clicks the given cell.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='ClickCell302']/*"/>
		[MemberVisibility(MemberVisibilityLevel.User), Description("Clicks the given cell.")]
		public void ClickCell(int row, string columnName)
		{
			var target = VerifySapGridTarget();
			target.ClickCell(row, target.GetColumnIndexByHeader(columnName));
		} //ClickCell

		/// <summary>
		/// Clicks the cell in the first row that matches the given expression and column index.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='ClickCell303']/*"/>
		[MemberVisibility(MemberVisibilityLevel.User), Description("Clicks the cell in the first row that matches the given expression and column index.")]
		public void ClickCell(string expression, int column)
		{
			var target = VerifySapGridTarget();
			int nRow = FindRow(target, expression);
			target.ClickCell(nRow, column);
		} //ClickCell

		/// <summary>
		/// Clicks the cell in the first row that matches the given expression and column name.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='ClickCell304']/*"/>
		[MemberVisibility(MemberVisibilityLevel.User), Description("Clicks the cell in the first row that matches the given expression and column name.")]
		public void ClickCell(string expression, string columnName)
		{
			var target = VerifySapGridTarget();
			int nRow = FindRow(target, expression);
			target.ClickCell(nRow, target.GetColumnIndexByHeader(columnName));
		} //ClickCell

		/// <summary>
		/// Double-clicks the given cell.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='DoubleClickCell301']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Double-clicks the given cell.")]
		public void DoubleClickCell(int row, int column)
		{
			var target = VerifySapGridTarget();
			target.DoubleClickCell(row, column);
		} //DoubleClickCell

		/// <summary>
		/// Double-clicks the given cell.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='DoubleClickCell302']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Double-clicks the given cell.")]
		public void DoubleClickCell(int row, string columnName)
		{
			var target = VerifySapGridTarget();
			target.DoubleClickCell(row, target.GetColumnIndexByHeader(columnName));
		} //DoubleClickCell

		/// <summary>
		/// Double-clicks the cell in the first row that matches the given expression and column index.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='DoubleClickCell303']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Double-clicks the cell in the first row that matches the given expression and column name.")]
		public void DoubleClickCell(string expression, int column)
		{
			var target = VerifySapGridTarget();
			int nRow = FindRow(target, expression);
			target.DoubleClickCell(nRow, column);
		} //DoubleClickCell

		/// <summary>
		/// Double-clicks the cell in the first row that matches the given expression and column name.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='DoubleClickCell304']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Double-clicks the cell in the first row that matches the given expression and column name.")]
		public void DoubleClickCell(string expression, string columnName)
		{
			var target = VerifySapGridTarget();
			int nRow = FindRow(target, expression);
			target.DoubleClickCell(nRow, target.GetColumnIndexByHeader(columnName));
		} //DoubleClickCell

		/// <summary>
		/// Selects the given cell.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='SelectCell301']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Selects the given cell.")]
		public void SelectCell(int row, int column)
		{
			var target = VerifySapGridTarget();
			target.SelectCell(row, column);
		} //SelectCell

		/// <summary>
		/// Selects the given cell.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='SelectCell302']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Selects the given cell.")]
		public void SelectCell(int row, string columnName)
		{
			var target = VerifySapGridTarget();
			target.SelectCell(row, target.GetColumnIndexByHeader(columnName));
		} //SelectCell

		/// <summary>
		/// Selects the cell in the first row that matches the given expression and column index.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='SelectCell303']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Selects the cell in the first row that matches the given expression and column index.")]
		public void SelectCell(string expression, int column)
		{
			var target = VerifySapGridTarget();
			int nRow = FindRow(target, expression);
			target.SelectCell(nRow, column);
		} //SelectCell

		/// <summary>
		/// Selects the cell in the first row that matches the given expression and column name.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='SelectCell304']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Selects the cell in the first row that matches the given expression and column name.")]
		public void SelectCell(string expression, string columnName)
		{
			var target = VerifySapGridTarget();
			int nRow = FindRow(target, expression);
			target.SelectCell(nRow, target.GetColumnIndexByHeader(columnName));
		} //SelectCell

		/// <summary>
		/// Selects or unselects the given row.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='SelectRow401']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Selects or unselects the given row.")]
		public virtual void SelectRow(int row, bool value)
		{
			var target = VerifySapGridTarget();
			target.SelectRow(row, value);
		} //SelectRow

		/// <summary>
		/// Selects or unselects the rows that match the given expression.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='SelectRow402']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Selects or unselects the rows that match the given expression.")]
		public virtual void SelectRow(string expression, bool value)
		{
			// A fresh snapshot is built on each call, and the using block disposes it once every
			// matching row has been handled.
			var target = VerifySapGridTarget();
			using (var tbl = CreateDataTable(target))
			{
				// Every matching row is selected or unselected in grid order. An empty match is
				// not an error here. The indexes come from the snapshot, not from the live grid.
				var matchingRows = tbl.Select(expression);
				foreach (var matchingRow in matchingRows)
					target.SelectRow((int)matchingRow.ItemArray[0], value);
			} //using
		} //SelectRow

		/// <summary>
		/// Selects or unselects the given column.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='SelectColumn401']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Selects or unselects the given column.")]
		public virtual void SelectColumn(int column, bool value)
		{
			var target = VerifySapGridTarget();
			target.SelectColumn(column, value);
		} //SelectColumn

		/// <summary>
		/// Selects or unselects the given column.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='SelectColumn402']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Selects or unselects the given column.")]
		public virtual void SelectColumn(string columnName, bool value)
		{
			var target = VerifySapGridTarget();
			target.SelectColumn(target.GetColumnIndexByHeader(columnName), value);
		} //SelectColumn

		/// <summary>
		/// Scrolls until the given cell is visible.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='EnsureVisible301']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Scrolls until the given cell is visible.")]
		public void EnsureVisible(int row, int column)
		{
			var target = VerifySapGridTarget();
			target.EnsureVisible(row, column);
		} //EnsureVisible

		/// <summary>
		/// Scrolls until the given cell is visible.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='EnsureVisible302']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Scrolls until the given cell is visible.")]
		public void EnsureVisible(int row, string columnName)
		{
			var target = VerifySapGridTarget();
			target.EnsureVisible(row, target.GetColumnIndexByHeader(columnName));
		} //EnsureVisible

		/// <summary>
		/// Scrolls the cell in the first row that matches the given expression and column index is visible.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='EnsureVisible303']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Scrolls the cell in the first row that matches the given expression and column index is visible.")]
		public void EnsureVisible(string expression, int column)
		{
			var target = VerifySapGridTarget();
			int nRow = FindRow(target, expression);
			target.EnsureVisible(nRow, column);
		} //EnsureVisible

		/// <summary>
		/// Scrolls the cell in the first row that matches the given expression and column name is visible.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='EnsureVisible304']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Scrolls the cell in the first row that matches the given expression and column name is visible.")]
		public void EnsureVisible(string expression, string columnName)
		{
			var target = VerifySapGridTarget();
			int nRow = FindRow(target, expression);
			target.EnsureVisible(nRow, target.GetColumnIndexByHeader(columnName));
		} //EnsureVisible

		/// <summary>
		/// Searches the given column for the given value. The index of the first row where a match is found is returned.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='FindRow501']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Searches the given column for the given value. The index of the first row where a match is found is returned.")]
		public int FindRow(int column, string value)
		{
			var target = VerifySapGridTarget();
			// Compares with string.Equals, so the match is exact, ordinal and case-sensitive. A
			// null value never matches and ends in the exception below. RowCount is read from the
			// target again on every pass.
			for (int i = 0; i < target.RowCount; i++)
				if (target.GetCellValue(i, column).Equals(value))
					return i;
			// Names the column by index; column 2 and value "ABC" give "Column2 = ABC".
			throw new ExpressionMatchNotFoundException(this, "Column" + column + " = " + value);
		} //FindRow

		/// <summary>
		/// Searches the given column for the given value. The index of the first row where a match is found is returned.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='FindRow502']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Searches the given column for the given value. The index of the first row where a match is found is returned.")]
		public int FindRow(string columnName, string value)
		{
			var target = VerifySapGridTarget();
			// The header is resolved to an index once, before the scan, not once per row.
			int nColumn = target.GetColumnIndexByHeader(columnName);
			for (int i = 0; i < target.RowCount; i++)
				if (target.GetCellValue(i, nColumn).Equals(value))
					return i;
			// Names the column by its header, e.g. "Status = ABC".
			throw new ExpressionMatchNotFoundException(this, columnName + " = " + value);
		} //FindRow

		/// <summary>
		/// Searches the table for the first row that matches the expression.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='FindRow503']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Searches the table for the first row that matches the expression.")]
		public int FindRow(string expression)
		{
			var target = VerifySapGridTarget();
			return FindRow(target, expression);
		} //FindRow

		/// <summary>
		/// Returns a list of row indexes that match the given expression.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='FindRows']/*"/>
		[MemberVisibility(MemberVisibilityLevel.Framework), Description("Returns a list of row indexes that match the given expression.")]
		public int[] FindRows(string expression)
		{
			var target = VerifySapGridTarget();
			// Indexes are copied into a plain array before the using block disposes the snapshot,
			// so the result stays valid afterwards.
			using (var tbl = CreateDataTable(target))
			{
				var matchingRows = tbl.Select(expression);
				// Throws when nothing matches, so FindRows never returns an empty array.
				// SelectRow(string, bool), by contrast, does nothing when no row matches.
				if (matchingRows.Length == 0)
					throw new ExpressionMatchNotFoundException(this, expression);
				var selectedRows = new int[matchingRows.Length];
				for (int i = 0; i < selectedRows.Length; i++)
					selectedRows[i] = (int)matchingRows[i].ItemArray[0];
				return selectedRows;
			} //using
		} //FindRows
		#endregion

		#region SapControl Overrides

		#region Protected Methods
		/// <summary>
		/// Calls the <see cref="VerifyTarget"/> method and casts the result to an <see cref="RaltaRix.Adapters.Targets.IGridTarget"/> interface.
		/// </summary>
		/// <returns>The current target adapter, cast as an <see cref="RaltaRix.Adapters.Targets.IGridTarget"/> interface.</returns>
		/// <include file="_docs.xml" path="docs/methods/*[@name='VerifyTarget']/*"/>
		protected virtual IGridTarget VerifySapGridTarget()
		{
			// The as cast yields null rather than throwing when the verified target is not an
			// IGridTarget. Every grid member dereferences the result directly.
			return VerifyTarget() as IGridTarget;
		} //VerifySapGridTarget

		/// <summary>
		/// Searches for the first row in the given grid target matching the given expression.
		/// </summary>
		/// <param name="target">Target to search in.</param>
		/// <param name="expression">Expression to look for.</param>
		/// <returns>Index of the matching row.</returns>
		/// <include file="_docs.xml" path="docs/methods/*[@name='FindRow']/*"/>
		protected int FindRow(IGridTarget target, string expression)
		{
			// -1 marks "no match", since a real index is always 0 or more. The check below turns
			// it into ExpressionMatchNotFoundException, so callers never receive -1.
			int nRow = -1;
			// The index is copied out of the row before the using block disposes the snapshot.
			using (var tbl = CreateDataTable(target))
			{
				// Rows were added in grid order and the table has no sort or primary key, so the
				// first match is the lowest matching grid row. An empty or null expression matches
				// every row, giving 0 when the grid has rows. Malformed syntax makes Select throw.
				var matchingRows = tbl.Select(expression);
				if (matchingRows.Length != 0)
					nRow = (int)matchingRows[0].ItemArray[0];
			} //using

			if (nRow < 0)
				throw new ExpressionMatchNotFoundException(this, expression);
			return nRow;
		} //FindRow
		#endregion

		#region SapControl Member Overrides

		/// <summary>
		/// Adds or Removes any exposed events that have subscribers.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='RegisterEvents']/*"/>
		protected override void RegisterEvents()
		{
			base.RegisterEvents();

			//grid events
			var eventList = Events;
			// A target event is wired only when Events already holds a subscriber under its key.
			// UnregisterEvents must check the same keys and detach the same handlers; otherwise a
			// handler stays attached to the target or a -= is skipped.
			if (eventList[GridCellClickedEvent] != null)
				GridTarget.GridCellClicked += OnGridCellClicked;
			if (eventList[GridCellDoubleClickedEvent] != null)
				GridTarget.GridCellDoubleClicked += OnGridCellDoubleClicked;
			if (eventList[GridCellSelectedEvent] != null)
				GridTarget.GridCellSelected += OnGridCellSelected;
		} //RegisterEvents

		/// <summary>
		/// Removes any exposed events that no longer have subscribers.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='UnregisterEvents']/*"/>
		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();

			//grid events
			var eventList = Events;
			// Mirrors RegisterEvents key for key. The -= uses the same method groups as the +=, so
			// the delegate added there is the one removed.
			if (eventList[GridCellClickedEvent] != null)
				GridTarget.GridCellClicked -= OnGridCellClicked;
			if (eventList[GridCellDoubleClickedEvent] != null)
				GridTarget.GridCellDoubleClicked -= OnGridCellDoubleClicked;
			if (eventList[GridCellSelectedEvent] != null)
				GridTarget.GridCellSelected -= OnGridCellSelected;
		} //UnregisterEvents
		#endregion

		#region Grid-Specific Event Handlers
		/// <summary>
		/// Fires the <see cref="GridCellClicked"/> event.
		/// </summary>
		/// <param name="sender">Sender of this event.</param>
		/// <param name="args">Event argument.</param>
		/// <include file="_docs.xml" path="docs/methods/*[@name='GridCellClicked']/*"/>
		protected void OnGridCellClicked(object sender, GridEventArgs args)
		{
			// The target's sender is not forwarded; subscribers are found by GridCellClickedEvent
			// and receive args unchanged.
			FireEventAsynchronously(GridCellClickedEvent, args);
		} //OnGridCellClicked

		/// <summary>
		/// Fires the <see cref="GridCellDoubleClicked"/> event.
		/// </summary>
		/// <param name="sender">Sender of this event.</param>
		/// <param name="args">Event argument.</param>
		/// <include file="_docs.xml" path="docs/methods/*[@name='GridCellDoubleClicked']/*"/>
		protected void OnGridCellDoubleClicked(object sender, GridEventArgs args)
		{
			// Subscribers are found by GridCellDoubleClickedEvent, and the target's sender is not
			// forwarded.
			FireEventAsynchronously(GridCellDoubleClickedEvent, args);
		} //OnGridCellDoubleClicked

		/// <summary>
		/// Fires the <see cref="GridCellSelected"/> event.
		/// </summary>
		/// <param name="sender">Sender of this event.</param>
		/// <param name="args">Event argument.</param>
		/// <include file="_docs.xml" path="docs/methods/*[@name='GridCellSelected']/*"/>
		protected void OnGridCellSelected(object sender, GridEventArgs args)
		{
			// Subscribers are found by GridCellSelectedEvent, and the target's sender is not
			// forwarded.
			FireEventAsynchronously(GridCellSelectedEvent, args);
		} //OnGridCellSelected
		#endregion

		/// <summary>
		/// Creates a <see cref="DataTable"/> from a given IGridTarget.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='CreateDataTable']/*"/>
		protected virtual DataTable CreateDataTable(IGridTarget gridTarget)
		{
			// Builds a fresh snapshot with RowCount × ColumnCount GetCellValue calls, so every
			// expression-based lookup reads the whole grid. A 1000-row, 10-column grid costs
			// 10,000 cell reads. Counts are read once up front, so the table reflects the grid at
			// that moment.
			DataTable tableCollection = new DataTable(Name);
			int columnCount = gridTarget.ColumnCount;
			int rowCount = gridTarget.RowCount;
			// Column 0 of the table holds the grid row index, so grid column i lands at table
			// column i + 1. With 3 grid columns the table has 4 columns. FindRow, FindRows and
			// SelectRow read ItemArray[0] to map a matching DataRow back to its grid row, so this
			// column must stay first and typed Int32 for their casts to work.
			tableCollection.Columns.Add("Index", typeof(System.Int32));
			for (int iCol = 0; iCol < columnCount; iCol++)
			{
				string columnName;
				columnName = gridTarget.GetColumnHeader(iCol);
				// Grid headers become the DataTable column names, which must be unique. A repeated
				// header, or one equal to "Index", makes Columns.Add throw DuplicateNameException.
				// Every column is typed String, so filter expressions work against the text of
				// each cell.
				tableCollection.Columns.Add(columnName, typeof(System.String));
			} //for

			for (int iRow = 0; iRow < rowCount; iRow++)
			{
				// Sized from the table's column count, which is columnCount + 1 because of the
				// Index column.
				Object[] cellValues = new Object[tableCollection.Columns.Count];
				cellValues[0] = iRow;
				for (int iCol = 0; iCol < columnCount; iCol++)
				{
					// Offset by one because slot 0 holds the row index. For example, grid cell (2,
					// 0) goes to cellValues[1] of the table row whose cellValues[0] is 2.
					cellValues[iCol + 1] = gridTarget.GetCellValue(iRow, iCol);
				} //for
				tableCollection.Rows.Add(cellValues);
			} //for
			return tableCollection;
		} //CreateDataTable
		#endregion

		#region Events

		/// <summary>
		/// Identifies the <see cref="GridCellClicked"/> event.
		/// </summary>
		/// <include file="_docs.xml" path="docs/events/*[@name='GridCellClickedKey']/*"/>
		[EventName("GridCellClicked")]
		protected static readonly object GridCellClickedEvent = new object();

		/// <summary>
		/// Notifies us when the user clicks a cell
		/// </summary>
		/// <include file="_docs.xml" path="docs/events/*[@name='GridCellClicked']/*"/>
		[ExpeditorPropertyDefinition(
	 "GridCellClick",
	 ValueSource.EventArgs,
	 "Row,Column", ValueSetTechnique.None, ""
	 )]
		[Description("Fires when a cell is clicked with the mouse.")]
		public event GridTargetEventHandler GridCellClicked
		{
			add
			{
				// The script's handler is stored in Events under GridCellClickedEvent. The lambda
				// hooks OnGridCellClicked on the target, and when it runs is left to
				// AddEventHandler. The remove lambda below must undo exactly this subscription.
				AddEventHandler(
					GridCellClickedEvent,
					value,
					() => { GridTarget.GridCellClicked += OnGridCellClicked; }
				);
			} //add
			remove
			{
				RemoveEventHandler(
					GridCellClickedEvent,
					value,
					() => { GridTarget.GridCellClicked -= OnGridCellClicked; }
				);
			} //remove
		} //event GridCellClicked


		/// <summary>
		/// Identifies the <see cref="GridCellDoubleClicked"/> event.
		/// </summary>
		/// <include file="_docs.xml" path="docs/events/*[@name='GridCellDoubleClickedKey']/*"/>
		[EventName("GridCellDoubleClicked")]
		protected static readonly object GridCellDoubleClickedEvent = new object();

		/// <summary>
		/// Notifies us when the user double-clicks a cell
		/// </summary>
		/// <include file="_docs.xml" path="docs/events/*[@name='GridCellDoubleClicked']/*"/>
		[ExpeditorPropertyDefinition(
	 "GridCellDoubleClick",
	 ValueSource.EventArgs,
	 "Row,Column", ValueSetTechnique.None, ""
	 )]
		[Description("Fires when a cell is double-clicked with the mouse.")]
		public event GridTargetEventHandler GridCellDoubleClicked
		{
			add
			{
				// Same pattern as GridCellClicked. The lambda here and the one in remove must name
				// the same target event and handler.
				AddEventHandler(
					GridCellDoubleClickedEvent,
					value,
					() => { GridTarget.GridCellDoubleClicked += OnGridCellDoubleClicked; }
				);
			} //add
			remove
			{
				RemoveEventHandler(
					GridCellDoubleClickedEvent,
					value,
					() => { GridTarget.GridCellDoubleClicked -= OnGridCellDoubleClicked; }
				);
			} //remove
		} //event GridCellDoubleClicked

		/// <summary>
		/// Identifies the <see cref="GridCellSelected"/> event.
		/// </summary>
		/// <include file="_docs.xml" path="docs/events/*[@name='GridCellSelectedKey']/*"/>
		[EventName("GridCellSelected")]
		protected static readonly object GridCellSelectedEvent = new object();

		/// <summary>
		/// Notifies us when the user selects a cell
		/// </summary>
		/// <include file="_docs.xml" path="docs/events/*[@name='GridCellSelected']/*"/>
		[ExpeditorPropertyDefinition(
	 "GridCellSelect",
	 ValueSource.EventArgs,
	 "Row,Column", ValueSetTechnique.None, ""
	 )]
		[Description("Fires when a cell selected with the mouse or keyboard.")]
		public event GridTargetEventHandler GridCellSelected
		{
			add
			{
				// Same pattern as GridCellClicked. The lambda here and the one in remove must name
				// the same target event and handler.
				AddEventHandler(
					GridCellSelectedEvent,
					value,
					() => { GridTarget.GridCellSelected += OnGridCellSelected; }
				);
			} //add
			remove
			{
				RemoveEventHandler(
					GridCellSelectedEvent,
					value,
					() => { GridTarget.GridCellSelected -= OnGridCellSelected; }
				);
			} //remove
		} //event GridCellSelected
		#endregion

		#region Scrollable Control	
		/// <summary>
		/// Calls the <see cref="VerifyTarget"/> method and casts the result to an <see cref="RaltaRix.Adapters.Targets.IScrollableControlTarget"/> interface.
		/// </summary>
		/// <returns>The current target adapter, cast as an <see cref="RaltaRix.Adapters.Targets.IScrollableControlTarget"/> interface.</returns>
		/// <include file="_docs.xml" path="docs/methods/*[@name='VerifyTarget']/*"/>
		protected virtual IScrollableControlTarget VerifyScrollableTarget()
		{
			// Scrolling goes through its own interface, cast separately from IGridTarget. The as
			// cast yields null when the target does not implement IScrollableControlTarget.
			return VerifyTarget() as IScrollableControlTarget;
		} //VerifyScrollableTarget

		/// <include file="_docs.xml" path="docs/methods/*[@name='ScrollDown108']/*"/>
		public void ScrollDown(int nLines)
		{
			var target = VerifyScrollableTarget();
			// nLines goes to the target unchanged; no range check is done here.
			target.ScrollDown(nLines);
		} //ScrollDown

		/// <include file="_docs.xml" path="docs/methods/*[@name='ScrollUp109']/*"/>
		public void ScrollUp(int nLines)
		{
			var target = VerifyScrollableTarget();
			target.ScrollUp(nLines);
		} //ScrollUp

		/// <summary>
		/// Gets the maximum possible horizontal scroll position.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='ScrollMaximumHorizontal211']/*"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.User)]
		public int ScrollMaximumHorizontal
		{
			get
			{
				var target = VerifyScrollableTarget();
				return target.HScrollMaximum;
			} //get
		} //ScrollMaximumHorizontal

		/// <summary>
		/// Gets the minimum possible vertical scroll position.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='ScrollMinimumVertical212']/*"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.User)]
		public int ScrollMinimumVertical
		{
			get
			{
				var target = VerifyScrollableTarget();
				return target.VScrollMinimum;
			} //get
		} //ScrollMinimumVertical

		/// <summary>
		/// Gets the maximum possible vertical scroll position.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='ScrollMaximumVertical213']/*"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.User)]
		public int ScrollMaximumVertical
		{
			get
			{
				var target = VerifyScrollableTarget();
				return target.VScrollMaximum;
			} //get
		} //ScrollMaximumVertical

		/// <summary>
		/// Gets the minimum possible horizontal scroll position.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='ScrollMinimumHorizontal214']/*"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.User)]
		public int ScrollMinimumHorizontal
		{
			get
			{
				var target = VerifyScrollableTarget();
				return target.HScrollMinimum;
			} //get
		} //ScrollMinimumHorizontal

		/// <summary>
		/// Gets or sets the vertical scroll position.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='ScrollPositionVertical215']/*"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.User)]
		public int ScrollPositionVertical
		{
			get
			{
				var target = VerifyScrollableTarget();
				return target.VScrollPosition;
			} //get
			set
			{
				var target = VerifyScrollableTarget();
				// The value goes to the target unchanged. ScrollMinimumVertical and
				// ScrollMaximumVertical report the target's bounds.
				target.VScrollPosition = value;
			} //set
		} //ScrollPositionVertical

		/// <summary>
		/// Gets or sets the horizontal scroll position.
		/// </summary>
		/// <include file="_docs.xml" path="docs/methods/*[@name='ScrollPositionHorizontal216']/*"/>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.User)]
		public int ScrollPositionHorizontal
		{
			get
			{
				var target = VerifyScrollableTarget();
				return target.HScrollPosition;
			} //get
			set
			{
				var target = VerifyScrollableTarget();
				// The value goes to the target unchanged. ScrollMinimumHorizontal and
				// ScrollMaximumHorizontal report the target's bounds.
				target.HScrollPosition = value;
			} //set
		} //ScrollPositionHorizontal
		#endregion
	} //SapGrid
} //namespace
