using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using RaltaRix.TypeManagement;

using RaltaRix;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.SAP.Interfaces;


namespace RaltaRix.Adapters.SAP.Controls
{
	[ToolboxBitmap(typeof(DataGridView))]
	[ToolboxItem(false)]
	public class SapAxGrid : SapControl
	{
		/// <summary>Gets the number of rows currently in the grid.</summary>
		[Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Protected)]
		[Description("Gets the number of rows currently in the grid.")]
		public int RowCount
		{
			get
			{
				// Every member goes through VerifySapGridTarget, so each access re-checks the
				// target rather than caching it.
				var target = VerifySapGridTarget();
				return target.RowCount;
			}
		}

		/// <summary>Gets the number of columns currently in the grid.</summary>
		[Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Protected)]
		[Description("Gets the number of columns currently in the grid.")]
		public int ColumnCount
		{
            get
            {
                var target = VerifySapGridTarget();
                return target.ColumnCount;
            }
		}

		/// <summary>Returns a collection containing the columns headers defined in this grid.</summary>
		[Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Returns a collection containing the columns headers defined in this grid.")]
		public string[] ColumnHeaders
		{
            get
            {
                var target = VerifySapGridTarget();
                // ColumnCount is read once, and headers are collected in column-index order, so
                // headers[i] names column i.
                string[] headers = new string[target.ColumnCount];
                for (int i = 0; i < headers.Length; ++i)
                    headers[i] = target.GetColumnHeader(i);
                return headers;
            }
		}

		/// <summary>Returns the index of the selected row (the first row is index 0).</summary>
		[Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Protected)]
		[Description("Returns the index of the selected row (the first row is index 0).")]
		public int SelectedRow
		{
            get
            {
                var target = VerifySapGridTarget();
                return target.SelectedRow;
            }
		}

		/// <summary>Returns the index of the selected column (the first column is index 0).</summary>
		[Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)] 
        [MemberVisibility(MemberVisibilityLevel.Protected)]
		[Description("Returns the index of the selected column (the first column is index 0).")]
		public int SelectedColumn
		{
            get
            {
                var target = VerifySapGridTarget();
                return target.SelectedColumn;
            }
		}

		/// <summary>Returns a read-only Data Table containing the contents of the grid.</summary>
        /// <remarks>There is row index column with type <see cref="int"/></remarks> 
		[Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Protected)]
		[Description("Returns a read-only Data Table containing the contents of the grid.")]
		public virtual DataTable DataTable
		{
            get
            {
                var target = VerifySapGridTarget();
                // Each read returns a new snapshot, not a live view. Changes made to it do not
                // reach the grid, and every read rebuilds it from the target.
                return CreateDataTable(target);
            }
		}

        /// <summary>
        /// Unlike VerifySapGridTarget, this reads ControlTarget without verification; only the
        /// event wiring uses it.
        /// </summary>
        IVirtualSAPAxGridTarget GridTarget
        {
            get { return this.ControlTarget as IVirtualSAPAxGridTarget; }
        }


		//=================================================================================================================
		// Methods
		//=================================================================================================================

		/// <summary>Gets the value of the given cell.</summary>
		[MemberVisibility(MemberVisibilityLevel.Protected)]
		[Description("Gets the value of the given cell.")]
		public string GetCellValue(int row, int column)
		{
            var target = VerifySapGridTarget();
			return target.GetCellValue(row, column);
		}

		/// <summary>Gets the value of the given cell.</summary>
		[MemberVisibility(MemberVisibilityLevel.Protected)]
		[Description("Gets the value of the given cell.")]
		public string GetCellValue(int row, string columnName)
		{
            var target = VerifySapGridTarget();
			return target.GetCellValue(row, target.GetColumnIndexByHeader(columnName));
		}

		/// <summary>Gets the value of cell in the first row that matches the given expression and column index.</summary>
		[MemberVisibility(MemberVisibilityLevel.Protected)]
		[Description("Gets the value of cell in the first row that matches the given expression and column index.")]
		public string GetCellValue(string expression, int column)
		{
            var target = VerifySapGridTarget();
			// The row is found in a snapshot taken just before the read, so rows added or removed
			// in the grid in between change which row is read.
			int row = FindRow(target, expression);

			return target.GetCellValue(row, column);
		}

		/// <summary>Gets the value of cell in the first row that matches the given expression and column name.</summary>        
		[MemberVisibility(MemberVisibilityLevel.Protected)]
		[Description("Gets the value of cell in the first row that matches the given expression and column name.")]
		public string GetCellValue(string expression, string columnName)
		{
			var target = VerifySapGridTarget();
			int row = FindRow(target, expression);

			return target.GetCellValue(row, target.GetColumnIndexByHeader(columnName));
		}

		/// <summary>Sets the value of the given cell.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Sets the value of the given cell.")]
		public virtual void SetCellValue(int row, int column, string value)
		{
            var target = VerifySapGridTarget();
            target.SetCellValue(row, column, value);
		}

		/// <summary>Sets the value of the given cell.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Sets the value of the given cell.")]
		public virtual void SetCellValue(int row, string columnName, string value)
		{
			var target = VerifySapGridTarget();
            target.SetCellValue(row, target.GetColumnIndexByHeader(columnName), value);
		}

		/// <summary>Set the value of cell in the first row that matches the given expression and column index.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Set the value of cell in the first row that matches the given expression and column index.")]
		public virtual void SetCellValue(string expression, int column, string value)
		{
			var target = VerifySapGridTarget();
			int row = FindRow(target, expression);

			target.SetCellValue(row, column, value);
		}

		/// <summary>Set the value of cell in the first row that matches the given expression and column name.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Set the value of cell in the first row that matches the given expression and column name.")]
		public virtual void SetCellValue(string expression, string columnName, string value)
		{
            var target = VerifySapGridTarget();
            int row = FindRow(target, expression);

            target.SetCellValue(row, target.GetColumnIndexByHeader(columnName), value);
		}

        /// <summary>Clicks the given cell.</summary>
		[MemberVisibility(MemberVisibilityLevel.Protected)]
		[Description("Clicks the given cell.")]
		public void ClickCell(int row, int column)
		{
			var target = VerifySapGridTarget();
			target.ClickCell(row, column);
		}

		/// <summary>Clicks the given cell.</summary>
		[MemberVisibility(MemberVisibilityLevel.Protected)]
		[Description("Clicks the given cell.")]
		public void ClickCell(int row, string columnName)
		{
			var target = VerifySapGridTarget();
			target.ClickCell(row, target.GetColumnIndexByHeader(columnName));
		}

		/// <summary>Clicks the cell in the first row that matches the given expression and column index.</summary>
		[MemberVisibility(MemberVisibilityLevel.Protected)]
		[Description("Clicks the cell in the first row that matches the given expression and column index.")]
		public void ClickCell(string expression, int column)
		{
            var target = VerifySapGridTarget();
            int row = FindRow(target, expression);

			target.ClickCell(row, column);
		}

		/// <summary>Clicks the cell in the first row that matches the given expression and column name.</summary>
		[MemberVisibility(MemberVisibilityLevel.Protected)]
		[Description("Clicks the cell in the first row that matches the given expression and column name.")]
		public void ClickCell(string expression, string columnName)
		{
			var target = VerifySapGridTarget();
			int row = FindRow(target, expression);

			target.ClickCell(row, target.GetColumnIndexByHeader(columnName));
		}

		/// <summary>Double-clicks the given cell.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Double-clicks the given cell.")]
		public void DoubleClickCell(int row, int column)
		{
			var target = VerifySapGridTarget();
			target.DoubleClickCell(row, column);
		}

		/// <summary>Double-clicks the given cell.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Double-clicks the given cell.")]
		public void DoubleClickCell(int row, string columnName)
		{
            var target = VerifySapGridTarget();
            target.DoubleClickCell(row, target.GetColumnIndexByHeader(columnName));
		}

		/// <summary>Double-clicks the cell in the first row that matches the given expression and column name.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Double-clicks the cell in the first row that matches the given expression and column name.")]
		public void DoubleClickCell(string expression, int column)
		{
            var target = VerifySapGridTarget();
            int row = FindRow(target, expression);

            target.DoubleClickCell(row, column);
		}

		/// <summary>Double-clicks the cell in the first row that matches the given expression and column name.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Double-clicks the cell in the first row that matches the given expression and column name.")]
		public void DoubleClickCell(string expression, string columnName)
		{			
			var target = VerifySapGridTarget();
			int row = FindRow(target, expression);

			target.DoubleClickCell(row, target.GetColumnIndexByHeader(columnName));
		}

		/// <summary>Clicks the button inside the given cell.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Clicks the button inside the given cell.")]
		public void ClickCellButton(int row, int column)
		{
			var target = VerifySapGridTarget();
			target.ClickCellButton(row, column);
		}

		/// <summary>Clicks the button inside the given cell.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Clicks the button inside the given cell.")]
		public void ClickCellButton(int row, string columnName)
		{
            var target = VerifySapGridTarget();
            target.ClickCellButton(row, target.GetColumnIndexByHeader(columnName));
		}

		/// <summary>Clicks the button inside the cell in the first row that matches the given expression and column name.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Clicks the button inside the cell in the first row that matches the given expression and column name.")]
		public void ClickCellButton(string expression, int column)
		{
            var target = VerifySapGridTarget();
            int row = FindRow(target, expression);

            target.ClickCellButton(row, column);
		}

		/// <summary>Clicks the button inside the cell in the first row that matches the given expression and column name.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Clicks the button inside the cell in the first row that matches the given expression and column name.")]
		public void ClickCellButton(string expression, string columnName)
		{
            var target = VerifySapGridTarget();
            int row = FindRow(target, expression);

            target.ClickCellButton(row, target.GetColumnIndexByHeader(columnName));
		}

		/// <summary>Selects the given cell.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Selects the given cell.")]
		public void SelectCell(int row, int column)
		{
			var target = VerifySapGridTarget();
			target.SelectCell(row, column);
		}

		/// <summary>Selects the given cell.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Selects the given cell.")]
		public void SelectCell(int row, string columnName)
		{
            var target = VerifySapGridTarget();
            target.SelectCell(row, target.GetColumnIndexByHeader(columnName));
		}

		/// <summary>Selects the cell in the first row that matches the given expression and column index.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Selects the cell in the first row that matches the given expression and column index.")]
		public void SelectCell(string expression, int column)
		{
			var target = VerifySapGridTarget();
			int row = FindRow(target, expression);

			target.SelectCell(row, column);
		}

		/// <summary>Selects the cell in the first row that matches the given expression and column name.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Selects the cell in the first row that matches the given expression and column name.")]
		public void SelectCell(string expression, string columnName)
		{
            var target = VerifySapGridTarget();
            int row = FindRow(target, expression);

            target.SelectCell(row, target.GetColumnIndexByHeader(columnName));
		}

        /// <summary>Selects or unselects the given row.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Selects or unselects the given row.")]
		public virtual void SelectRow(int row, bool value)
		{
            var target = VerifySapGridTarget();
            target.SelectRow(row, value);
		}

		/// <summary>Selects or unselects the rows that match the given expression.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Selects or unselects the rows that match the given expression.")]
		public virtual void SelectRow(string expression, bool value)
		{
			var target = VerifySapGridTarget();

			using (DataTable grid = CreateDataTable(target))
			{
				// Unlike FindRow and FindRows, finding no match is not an error here: nothing is
				// selected or unselected and no exception is thrown.
				DataRow[] foundRows = grid.Select(expression);

				foreach (DataRow row in foundRows)
					target.SelectRow((int)row.ItemArray[0], value);
			}
		}

		/// <summary>Selects or unselects the given column.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Selects or unselects the given column.")]
		public virtual void SelectColumn(int column, bool value)
		{
			var target = VerifySapGridTarget();
			target.SelectColumn(column, value);
		}

		/// <summary>Selects or unselects the given column.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Selects or unselects the given column.")]
		public virtual void SelectColumn(string columnName, bool value)
		{
			var target = VerifySapGridTarget();
            target.SelectColumn(target.GetColumnIndexByHeader(columnName), value);
		}

		/// <summary>Scrolls until the given cell is visible.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Scrolls until the given cell is visible.")]
		public void EnsureVisible(int row, int column)
		{
			var target = VerifySapGridTarget();
			target.EnsureVisible(row, column);
		}

		/// <summary>Scrolls until the given cell is visible.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Scrolls until the given cell is visible.")]
		public void EnsureVisible(int row, string columnName)
		{
			var target = VerifySapGridTarget();
            target.EnsureVisible(row, target.GetColumnIndexByHeader(columnName));
		}

		/// <summary>Scrolls the cell in the first row that matches the given expression and column index is visible.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Scrolls the cell in the first row that matches the given expression and column index is visible.")]
		public void EnsureVisible(string expression, int column)
		{
			var target = VerifySapGridTarget();
			int row = FindRow(target, expression);

			target.EnsureVisible(row, column);
		}

		/// <summary>Scrolls the cell in the first row that matches the given expression and column name is visible.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Scrolls the cell in the first row that matches the given expression and column name is visible.")]
		public void EnsureVisible(string expression, string columnName)
		{
			var target = VerifySapGridTarget();
			int row = FindRow(target, expression);

			target.EnsureVisible(row, target.GetColumnIndexByHeader(columnName));
		}

        /// <summary>Searches the given column for the given value. The index of the first row where a match is found is returned.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Searches the given column for the given value. The index of the first row where a match is found is returned.")]
		public int FindRow(int column, string value)
		{
            var target = VerifySapGridTarget();
            // Scans top-down and returns the first exact match. string.Equals is ordinal and
            // case-sensitive, so "abc" does not match "ABC". RowCount is read from the target
            // again on every pass.
            for (int row = 0; row < target.RowCount; ++row)
                if (target.GetCellValue(row, column).Equals(value))
                    return row;

            // The message is written like an expression: column 3 with value "A" gives "Column3 =
            // A".
            throw new ExpressionMatchNotFoundException(this, "Column" + column.ToString() + " = " + value);
		}

        /// <summary>Searches the given column for the given value. The index of the first row where a match is found is returned.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Searches the given column for the given value. The index of the first row where a match is found is returned.")]
		public int FindRow(string columnName, string value)
		{
			var target = VerifySapGridTarget();

            // The header is resolved once before the scan rather than once per row.
            int column = target.GetColumnIndexByHeader(columnName);
            for (int row = 0; row < target.RowCount; ++row)
                if (target.GetCellValue(row, column).Equals(value))
                    return row;

            throw new ExpressionMatchNotFoundException(this, columnName + " = " + value);
		}

		/// <summary>Searches the table for the first row that matches the expression.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Searches the table for the first row that matches the expression.")]
		public int FindRow(string expression)
		{
			var target = VerifySapGridTarget();
            return FindRow(target, expression);
		}

		/// <summary>Returns a list of row indexes that match the given expression.</summary>
		[MemberVisibility(MemberVisibilityLevel.Interface)]
		[Description("Returns a list of row indexes that match the given expression.")]
		public int[] FindRows(string expression)
		{
			var target = VerifySapGridTarget();

			using (DataTable grid = CreateDataTable(target))
			{
				DataRow[] foundRows = grid.Select(expression);
				// An empty result throws instead of returning an empty array, so a successful call
				// never yields a zero-length array.
				if (foundRows.Length == 0)
				{
					throw new ExpressionMatchNotFoundException(this, expression);
				}

				int[] rowIndexes = new int[foundRows.Length];

				for (int i = 0; i < rowIndexes.Length; ++i)
					rowIndexes[i] = (int)foundRows[i].ItemArray[0];

				return rowIndexes;
			}
		}

		/// <summary>Returns the target as an <see cref="IVirtualSAPAxGridTarget"/>.</summary>
		protected virtual IVirtualSAPAxGridTarget VerifySapGridTarget()
		{
			// The as cast yields null instead of throwing when the verified target does not
			// implement IVirtualSAPAxGridTarget.
			return this.VerifyTarget() as IVirtualSAPAxGridTarget;
		}

        /// <summary>Processes the given expression and returns the corresponding row index.</summary>
        /// <exception cref="ExpressionMatchNotFoundException">Thrown if the expression could not locate any items in the grid.</exception>
		protected int FindRow(IVirtualSAPAxGridTarget target, string expression)
		{
			// -1 marks "no match" because 0 is a valid row. The throw comes after the using block
			// so that the snapshot is disposed first.
			int row = -1;

			using (DataTable grid = CreateDataTable(target))
			{
				// The expression uses DataColumn expression syntax against the snapshot. A header
				// containing spaces or symbols needs brackets, e.g. "[Order No] = '42'". The
				// returned index only refers to the rows the grid held when the snapshot was
				// taken.
				DataRow[] foundRows = grid.Select(expression);

				// Only the first row that Select returns is used; any further matches are ignored.
				if (foundRows.Length != 0)
					row = (int)foundRows[0].ItemArray[0];
			}

			if (row < 0)
				throw new ExpressionMatchNotFoundException(this, expression);

			return row;
		}

		//=================================================================================================================
		// Events && Handling
		//=================================================================================================================

		/// <summary>Registers all events to be fired to client.</summary>
		protected override void RegisterEvents()
		{
            base.RegisterEvents();

			EventHandlerList events = this.Events;

			// The target is hooked only for events that already have a subscriber in Events.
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

            EventHandlerList events = this.Events;

			// This repeats the checks in RegisterEvents one for one, so that each += made there
			// has a matching -= here.
			if (events[GridCellClickedEvent] != null)
				GridTarget.GridCellClicked -= OnGridCellClicked;
			if (events[GridCellDoubleClickedEvent] != null)
				GridTarget.GridCellDoubleClicked -= OnGridCellDoubleClicked;
			if (events[GridCellSelectedEvent] != null)
				GridTarget.GridCellSelected -= OnGridCellSelected;
		}

		protected void OnGridCellClicked(object sender, GridEventArgs args)
		{
			// Re-raises under the same key that GridCellClicked stores its subscribers under. The
			// target's sender is not passed on; only the args are.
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

		//=================================================================================================================
		// Protected Helper Methods
		//=================================================================================================================

        /// <summary>Generates the grid table representation.</summary>
		protected virtual DataTable CreateDataTable(IVirtualSAPAxGridTarget gridTarget)
		{
            // Builds a new snapshot on every call and reads each cell through the target, so one
            // expression lookup costs RowCount × ColumnCount cell reads. For example, a 200-row,
            // 10-column grid takes 2,000 reads. The caller owns the returned table and disposes
            // it, as every caller in this class does.
            DataTable table = new DataTable(this.Name);

            int columnCount = gridTarget.ColumnCount;
			int rowCount = gridTarget.RowCount;

            // Column 0 holds the grid's own row index so that rows returned by Select can be
            // mapped back to the grid. Every caller casts ItemArray[0] to int, so this column must
            // stay first and stay typed int. It also lets expressions address rows directly:
            // "Index >= 3" matches rows 3 onward.
            table.Columns.Add("Index", typeof(int));
            for (int c = 0; c < columnCount; ++c)
            {
                string foundHeader = gridTarget.GetColumnHeader(c);
                // Headers become column names exactly as given. A repeated header, or one named
                // "Index", makes Add throw DuplicateNameException. All cell columns are strings,
                // so comparisons in expressions are textual: "Qty > '9'" is false for a cell
                // holding "10", because '1' sorts before '9'.
                table.Columns.Add(foundHeader, typeof(string));
            }

            for (int r = 0; r < rowCount; ++r)
            {
                // The array is sized from the table, which has one more column than columnCount;
                // that is why cell c is stored at c + 1.
                object[] rowArray = new object[table.Columns.Count];

                rowArray[0] = r;
                for (int c = 0; c < columnCount; ++c)
                {
                    rowArray[c + 1] = gridTarget.GetCellValue(r, c);
                }

                table.Rows.Add(rowArray);
            }

            return table;
		}

		//=================================================================================================================
		// Events
		//=================================================================================================================

		/// <summary>Fires when a cell is clicked with the mouse.</summary>
		[ExpeditorPropertyDefinition("GridCellClick", ValueSource.EventArgs, "Row,Column", ValueSetTechnique.None, "")]
		[Description("Fires when a cell is clicked with the mouse.")]
		public event GridTargetEventHandler GridCellClicked
		{
			// Both this delegate and RegisterEvents attach OnGridCellClicked. They must attach the
			// same method so that the -= in remove and the one in UnregisterEvents detach it.
			add { AddEventHandler(GridCellClickedEvent, value, delegate { GridTarget.GridCellClicked += OnGridCellClicked; }); }
			remove { RemoveEventHandler(GridCellClickedEvent, value, delegate { GridTarget.GridCellClicked -= OnGridCellClicked; }); }
		}

		/// <summary>Fires when a cell is double-clicked with the mouse.</summary>
		[ExpeditorPropertyDefinition("GridCellDoubleClick", ValueSource.EventArgs, "Row,Column", ValueSetTechnique.None, "")]
		[Description("Fires when a cell is double-clicked with the mouse.")]
		public event GridTargetEventHandler GridCellDoubleClicked
		{
			// Same pairing as GridCellClicked: the added and removed handler must both be
			// OnGridCellDoubleClicked.
			add { AddEventHandler(GridCellDoubleClickedEvent, value, delegate { GridTarget.GridCellDoubleClicked += OnGridCellDoubleClicked; }); }
			remove { RemoveEventHandler(GridCellDoubleClickedEvent, value, delegate { GridTarget.GridCellDoubleClicked -= OnGridCellDoubleClicked; }); }
		}

		/// <summary>Fires when a cell selected with the mouse or keyboard.</summary>
		[ExpeditorPropertyDefinition("GridCellSelect", ValueSource.EventArgs, "Row,Column", ValueSetTechnique.None, "")]
		[Description("Fires when a cell selected with the mouse or keyboard.")]
		public event GridTargetEventHandler GridCellSelected
		{
			// Same pairing as GridCellClicked: the added and removed handler must both be
			// OnGridCellSelected.
			add { AddEventHandler(GridCellSelectedEvent, value, delegate { GridTarget.GridCellSelected += OnGridCellSelected; }); }
			remove { RemoveEventHandler(GridCellSelectedEvent, value, delegate { GridTarget.GridCellSelected -= OnGridCellSelected; }); }
		}

		/// <summary>
		/// These static objects are keys into EventHandlerList, compared by reference and shared by
		/// all instances, so each must stay a distinct object.
		/// </summary>
		[EventName("GridCellClicked")]
		protected static readonly object GridCellClickedEvent = new object();

		[EventName("GridCellDoubleClicked")]
		protected static readonly object GridCellDoubleClickedEvent = new object();

		[EventName("GridCellSelected")]
		protected static readonly object GridCellSelectedEvent = new object();
	}
}
