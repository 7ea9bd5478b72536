using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Controls
{
	/// <summary>
	/// A grid control over an IGridTarget: cells are read, set, clicked and selected by row and column
	/// index, by column header, or in the first row that matches a DataTable expression. The DataTable
	/// of the grid holds the row index in its first column and one text column per header.
	/// </summary>
	[ToolboxItem(false)]
	[ToolboxBitmap(typeof(DataGridView))]
	public class Grid : Control
	{
		#region Event keys

		[EventName("GridCellClicked")]
		protected static readonly object GridCellClickedEvent = new object();

		[EventName("GridCellDoubleClicked")]
		protected static readonly object GridCellDoubleClickedEvent = new object();

		[EventName("GridCellSelected")]
		protected static readonly object GridCellSelectedEvent = new object();

		#endregion

		private Dictionary<string, int> mColumnNameMap;

		/// <summary>
		/// Gets the type of target to which this control is able to attach.
		/// </summary>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IGridTarget);
		}

		#region Properties

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public), Description("Gets the number of rows currently in the grid.")]
		public int RowCount
		{
			get { return VerifyGridTarget().RowCount; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public), Description("Gets the number of columns currently in the grid.")]
		public int ColumnCount
		{
			get { return VerifyGridTarget().ColumnCount; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public), Description("Returns a collection containing the columns headers defined in this grid.")]
		public string[] ColumnHeaders
		{
			get
			{
				RebuildColumnNameMap();
				return new List<string>(ColumnNameMap.Keys).ToArray();
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public), Description("Returns the index of the selected row (the first row is index 0).")]
		public int SelectedRow
		{
			get { return VerifyGridTarget().SelectedRow; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public), Description("Returns the index of the selected column (the first column is index 0).")]
		public int SelectedColumn
		{
			get { return VerifyGridTarget().SelectedColumn; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public), Description("Returns a read-only Data Table containing the contents of the grid.")]
		public virtual DataTable DataTable
		{
			get { return CreateDataTable(VerifyGridTarget()); }
		}

		/// <summary>The column index of each header; a repeated header gets a numbered alias.</summary>
		protected Dictionary<string, int> ColumnNameMap
		{
			get
			{
				if (mColumnNameMap == null)
					mColumnNameMap = new Dictionary<string, int>();
				return mColumnNameMap;
			}
		}

		private IGridTarget GridTarget
		{
			get { return ControlTarget as IGridTarget; }
		}

		#endregion

		#region Cells

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Gets the value of the given cell.")]
		public string GetCellValue(int row, int column)
		{
			return VerifyGridTarget().GetCellValue(row, column);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Gets the value of the given cell.")]
		public string GetCellValue(int row, string columnName)
		{
			IGridTarget target = VerifyGridTarget();
			RebuildColumnNameMap();
			return target.GetCellValue(row, GetColumnIndexForName(columnName, true));
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Gets the value of cell in the first row that matches the given expression and column index.")]
		public string GetCellValue(string expression, int column)
		{
			IGridTarget target = VerifyGridTarget();
			return target.GetCellValue(FindRow(target, expression), column);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Gets the value of cell in the first row that matches the given expression and column name.")]
		public string GetCellValue(string expression, string columnName)
		{
			IGridTarget target = VerifyGridTarget();
			int row = FindRow(target, expression);
			RebuildColumnNameMap();
			return target.GetCellValue(row, GetColumnIndexForName(columnName, true));
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Sets the value of the given cell.")]
		public virtual void SetCellValue(int row, int column, string value)
		{
			VerifyGridTarget().SetCellValue(row, column, value);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Sets the value of the given cell.")]
		public virtual void SetCellValue(int row, string columnName, string value)
		{
			IGridTarget target = VerifyGridTarget();
			RebuildColumnNameMap();
			target.SetCellValue(row, GetColumnIndexForName(columnName, true), value);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Set the value of cell in the first row that matches the given expression and column index.")]
		public virtual void SetCellValue(string expression, int column, string value)
		{
			IGridTarget target = VerifyGridTarget();
			target.SetCellValue(FindRow(target, expression), column, value);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Set the value of cell in the first row that matches the given expression and column name.")]
		public virtual void SetCellValue(string expression, string columnName, string value)
		{
			IGridTarget target = VerifyGridTarget();
			int row = FindRow(target, expression);
			RebuildColumnNameMap();
			target.SetCellValue(row, GetColumnIndexForName(columnName, true), value);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Clicks the given cell.")]
		public void ClickCell(int row, int column)
		{
			VerifyGridTarget().ClickCell(row, column);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Clicks the given cell.")]
		public void ClickCell(int row, string columnName)
		{
			IGridTarget target = VerifyGridTarget();
			RebuildColumnNameMap();
			target.ClickCell(row, GetColumnIndexForName(columnName, true));
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Clicks the cell in the first row that matches the given expression and column index.")]
		public void ClickCell(string expression, int column)
		{
			IGridTarget target = VerifyGridTarget();
			target.ClickCell(FindRow(target, expression), column);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Clicks the cell in the first row that matches the given expression and column name.")]
		public void ClickCell(string expression, string columnName)
		{
			IGridTarget target = VerifyGridTarget();
			int row = FindRow(target, expression);
			RebuildColumnNameMap();
			target.ClickCell(row, GetColumnIndexForName(columnName, true));
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Double-clicks the given cell.")]
		public void DoubleClickCell(int row, int column)
		{
			VerifyGridTarget().DoubleClickCell(row, column);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Double-clicks the given cell.")]
		public void DoubleClickCell(int row, string columnName)
		{
			IGridTarget target = VerifyGridTarget();
			RebuildColumnNameMap();
			target.DoubleClickCell(row, GetColumnIndexForName(columnName, true));
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Double-clicks the cell in the first row that matches the given expression and column index.")]
		public void DoubleClickCell(string expression, int column)
		{
			IGridTarget target = VerifyGridTarget();
			target.DoubleClickCell(FindRow(target, expression), column);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Double-clicks the cell in the first row that matches the given expression and column name.")]
		public void DoubleClickCell(string expression, string columnName)
		{
			IGridTarget target = VerifyGridTarget();
			int row = FindRow(target, expression);
			RebuildColumnNameMap();
			target.DoubleClickCell(row, GetColumnIndexForName(columnName, true));
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Selects the given cell.")]
		public virtual void SelectCell(int row, int column)
		{
			VerifyGridTarget().SelectCell(row, column);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Selects the given cell.")]
		public virtual void SelectCell(int row, string columnName)
		{
			IGridTarget target = VerifyGridTarget();
			RebuildColumnNameMap();
			target.SelectCell(row, GetColumnIndexForName(columnName, true));
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Selects the cell in the first row that matches the given expression and column index.")]
		public virtual void SelectCell(string expression, int column)
		{
			IGridTarget target = VerifyGridTarget();
			target.SelectCell(FindRow(target, expression), column);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Selects the cell in the first row that matches the given expression and column name.")]
		public virtual void SelectCell(string expression, string columnName)
		{
			IGridTarget target = VerifyGridTarget();
			int row = FindRow(target, expression);
			RebuildColumnNameMap();
			target.SelectCell(row, GetColumnIndexForName(columnName, true));
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Selects or unselects the given row.")]
		public virtual void SelectRow(int row, bool value)
		{
			VerifyGridTarget().SelectRow(row, value);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Selects or unselects the rows that match the given expression.")]
		public virtual void SelectRow(string expression, bool value)
		{
			IGridTarget target = VerifyGridTarget();
			using (DataTable table = CreateDataTable(target))
			{
				foreach (DataRow row in table.Select(expression))
					target.SelectRow((int)row.ItemArray[0], value);
			}
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Selects or unselects the given column.")]
		public virtual void SelectColumn(int column, bool value)
		{
			VerifyGridTarget().SelectColumn(column, value);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Selects or unselects the given column.")]
		public virtual void SelectColumn(string columnName, bool value)
		{
			IGridTarget target = VerifyGridTarget();
			RebuildColumnNameMap();
			target.SelectColumn(GetColumnIndexForName(columnName, true), value);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Scrolls until the given cell is visible.")]
		public void EnsureVisible(int row, int column)
		{
			VerifyGridTarget().EnsureVisible(row, column);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Scrolls until the given cell is visible.")]
		public void EnsureVisible(int row, string columnName)
		{
			IGridTarget target = VerifyGridTarget();
			RebuildColumnNameMap();
			target.EnsureVisible(row, GetColumnIndexForName(columnName, true));
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Scrolls until the cell in the first row that matches the given expression and column index is visible.")]
		public void EnsureVisible(string expression, int column)
		{
			IGridTarget target = VerifyGridTarget();
			target.EnsureVisible(FindRow(target, expression), column);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Scrolls until the cell in the first row that matches the given expression and column name is visible.")]
		public void EnsureVisible(string expression, string columnName)
		{
			IGridTarget target = VerifyGridTarget();
			int row = FindRow(target, expression);
			RebuildColumnNameMap();
			target.EnsureVisible(row, GetColumnIndexForName(columnName, true));
		}

		#endregion

		#region Find

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Searches the given column for the given value. The index of the first row where a match is found is returned.")]
		public int FindRow(int column, string value)
		{
			IGridTarget target = VerifyGridTarget();
			for (int row = 0; row < target.RowCount; row++)
			{
				if (target.GetCellValue(row, column).Equals(value))
					return row;
			}
			throw new ExpressionMatchNotFoundException(this, "Column" + column + " = " + value);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Searches the given column for the given value. The index of the first row where a match is found is returned.")]
		public int FindRow(string columnName, string value)
		{
			IGridTarget target = VerifyGridTarget();
			RebuildColumnNameMap();
			int column = GetColumnIndexForName(columnName, true);
			for (int row = 0; row < target.RowCount; row++)
			{
				if (target.GetCellValue(row, column).Equals(value))
					return row;
			}
			throw new ExpressionMatchNotFoundException(this, columnName + " = " + value);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Searches the table for the first row that matches the expression.")]
		public int FindRow(string expression)
		{
			return FindRow(VerifyGridTarget(), expression);
		}

		[MemberVisibility(MemberVisibilityLevel.Public), Description("Returns a list of row indexes that match the given expression.")]
		public int[] FindRows(string expression)
		{
			IGridTarget target = VerifyGridTarget();
			using (DataTable table = CreateDataTable(target))
			{
				DataRow[] matches = table.Select(expression);
				if (matches.Length == 0)
					throw new ExpressionMatchNotFoundException(this, expression);

				int[] rows = new int[matches.Length];
				for (int i = 0; i < rows.Length; i++)
					rows[i] = (int)matches[i].ItemArray[0];
				return rows;
			}
		}

		/// <summary>The index of the first row that matches the expression.</summary>
		protected int FindRow(IGridTarget target, string expression)
		{
			using (DataTable table = CreateDataTable(target))
			{
				DataRow[] matches = table.Select(expression);
				if (matches.Length == 0)
					throw new ExpressionMatchNotFoundException(this, expression);
				return (int)matches[0].ItemArray[0];
			}
		}

		#endregion

		#region Helpers

		/// <summary>The target as an IGridTarget.</summary>
		protected virtual IGridTarget VerifyGridTarget()
		{
			return VerifyTarget() as IGridTarget;
		}

		/// <summary>
		/// The contents of the grid as a table: the row index first, then one text column per header.
		/// </summary>
		protected virtual DataTable CreateDataTable(IGridTarget gridTarget)
		{
			var table = new DataTable(Name);
			int columnCount = gridTarget.ColumnCount;
			int rowCount = gridTarget.RowCount;

			table.Columns.Add("Index", typeof(int));
			RebuildColumnNameMap();
			foreach (string columnName in ColumnNameMap.Keys)
				table.Columns.Add(columnName, typeof(string));

			for (int row = 0; row < rowCount; row++)
			{
				object[] cells = new object[table.Columns.Count];
				cells[0] = row;
				for (int column = 0; column < columnCount; column++)
					cells[column + 1] = gridTarget.GetCellValue(row, column);
				table.Rows.Add(cells);
			}

			return table;
		}

		/// <summary>
		/// Maps each column header to its index; a header seen again is aliased with a numeric suffix.
		/// </summary>
		protected virtual void RebuildColumnNameMap()
		{
			IGridTarget target = VerifyGridTarget();

			ColumnNameMap.Clear();
			for (int i = 0, count = target.ColumnCount; i < count; i++)
			{
				string header = target.GetColumnHeader(i);
				if (ColumnNameMap.ContainsKey(header))
				{
					string name = header;
					int suffix = 1;
					while (ColumnNameMap.ContainsKey(name))
						name = $"{header}_{suffix++}";

					Diagnostic.TraceInfo(TraceCategory.WINDOWS, Adapter, this,
						$"Grid.RebuildColumnNameMap: Column {i} with name {header} is a duplicate of at least one other column.  Aliasing to {name}");
					ColumnNameMap[name] = i;
				}
				else
					ColumnNameMap[header] = i;
			}
		}

		/// <summary>The column index of a header; -1 or an exception when the grid has no such column.</summary>
		protected int GetColumnIndexForName(string name, bool exceptIfNotFound)
		{
			if (!ColumnNameMap.TryGetValue(name, out int index))
			{
				if (exceptIfNotFound)
					throw new BaseApplicationException($"Column name {name} not found");
				return -1;
			}

			return index;
		}

		#endregion

		#region Events

		protected override void RegisterEvents()
		{
			base.RegisterEvents();
			EventHandlerList events = Events;

			if (events[GridCellClickedEvent] != null)
				GridTarget.GridCellClicked += OnGridCellClicked;
			if (events[GridCellDoubleClickedEvent] != null)
				GridTarget.GridCellDoubleClicked += OnGridCellDoubleClicked;
			if (events[GridCellSelectedEvent] != null)
				GridTarget.GridCellSelected += OnGridCellSelected;
		}

		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();
			EventHandlerList events = Events;

			if (events[GridCellClickedEvent] != null)
				GridTarget.GridCellClicked -= OnGridCellClicked;
			if (events[GridCellDoubleClickedEvent] != null)
				GridTarget.GridCellDoubleClicked -= OnGridCellDoubleClicked;
			if (events[GridCellSelectedEvent] != null)
				GridTarget.GridCellSelected -= OnGridCellSelected;
		}

		protected void OnGridCellClicked(object sender, GridEventArgs args)
		{
			FireEventAsynchronously(GridCellClickedEvent, args);
		}

		protected void OnGridCellDoubleClicked(object sender, GridEventArgs args)
		{
			FireEventAsynchronously(GridCellDoubleClickedEvent, args);
		}

		protected void OnGridCellSelected(object sender, GridEventArgs args)
		{
			FireEventAsynchronously(GridCellSelectedEvent, args);
		}

		[ExpeditorPropertyDefinition("GridCellClick", ValueSource.EventArgs, "Row,Column", ValueSetTechnique.None, "")]
		[Description("Fires when a cell is clicked with the mouse.")]
		public event GridTargetEventHandler GridCellClicked
		{
			add { AddEventHandler(GridCellClickedEvent, value, () => { GridTarget.GridCellClicked += OnGridCellClicked; }); }
			remove { RemoveEventHandler(GridCellClickedEvent, value, () => { GridTarget.GridCellClicked -= OnGridCellClicked; }); }
		}

		[ExpeditorPropertyDefinition("GridCellDoubleClick", ValueSource.EventArgs, "Row,Column", ValueSetTechnique.None, "")]
		[Description("Fires when a cell is double-clicked with the mouse.")]
		public event GridTargetEventHandler GridCellDoubleClicked
		{
			add { AddEventHandler(GridCellDoubleClickedEvent, value, () => { GridTarget.GridCellDoubleClicked += OnGridCellDoubleClicked; }); }
			remove { RemoveEventHandler(GridCellDoubleClickedEvent, value, () => { GridTarget.GridCellDoubleClicked -= OnGridCellDoubleClicked; }); }
		}

		[ExpeditorPropertyDefinition("GridCellSelect", ValueSource.EventArgs, "Row,Column", ValueSetTechnique.None, "")]
		[Description("Fires when a cell is selected with the mouse or keyboard.")]
		public event GridTargetEventHandler GridCellSelected
		{
			add { AddEventHandler(GridCellSelectedEvent, value, () => { GridTarget.GridCellSelected += OnGridCellSelected; }); }
			remove { RemoveEventHandler(GridCellSelectedEvent, value, () => { GridTarget.GridCellSelected -= OnGridCellSelected; }); }
		}

		#endregion
	}
}
