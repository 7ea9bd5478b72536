/*
 * Exposes a Farpoint Spread 2.5 grid held in another process as an IDataGridTarget and an
 * IGridCellComboBoxTarget by forwarding calls to remote proxies. InitializeVirtual must run first:
 * it turns the target's mUri into an ObjectUri and creates an IVirtualGrid proxy and an
 * IVirtualGridCellComboBox proxy. Every other member then passes that ObjectUri by ref on each
 * call. Counts, selection, cell reads and writes, clicks and combo box access each map to one or a
 * few proxy calls, with row and column numbers passed through unchanged. DataTable and
 * GetRowValues copy grid contents into a new DataTable whose first column, Index, holds the grid
 * row number.
 */
namespace RaltaRix.Adapters.FarpointOCX
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using RaltaRix.Adapters;
	using RaltaRix.Adapters.Targets;
	using RaltaRix.Adapters.Windows;
	using RaltaRix.Diagnostics;
	using RaltaRix.Adapters.Virtual;
	using RaltaRix.TypeManagement;
	using RaltaRix.Virtual.Interfaces;
	using Torrovio.Remoting;
	using RaltaRix.DotNetControls;
	using DataGridCell = RaltaRix.DotNetControls.DataGridCell;

	[System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.DataGridView))]
	[System.ComponentModel.Designer("RaltaRix.Adapters.FarpointOCX.Design.FarpointSpread25Designer,RaltaRix.Adapters.FarpointOCX.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class FarpointSpread25Target : VirtualControlContainer, IDataGridTarget, IGridCellComboBoxTarget
	{
    /// <summary>
    /// Identity of the remote grid. It is built from mUri.ObjectId in InitializeVirtual and passed
    /// by ref to every proxy call, so the grid proxy and the combo box proxy address the same
    /// object.
    /// </summary>
    protected ObjectUri mObjectId;
    /// <summary>
    /// This must be called before any other member. Until it runs, mVirtualGrid keeps its default
    /// null, and every grid member fails with a NullReferenceException.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Hidden)]
    public void InitializeVirtual()
		{
			this.mObjectId = new ObjectUri(mUri.ObjectId);
      // The last argument is true only when mChildControlGenericEventsSupport is
      // GenericEventsSupport.None.
      this.mVirtualGrid = RaltaRixIPCProxy.CreateProxy<IVirtualGrid>(this.mUri, mContainerHelper.InvokeManager, true, (mChildControlGenericEventsSupport == GenericEventsSupport.None));
			// A null proxy ends initialization with an exception; the combo box proxy is created
			// only after the grid proxy has succeeded.
			if(this.mVirtualGrid == null) 
			{
				throw new Exception("IVirtualGrid interface not implemented by broker");
			}

      this.mVirtualGridCellComboBox = RaltaRixIPCProxy.CreateProxy<IVirtualGridCellComboBox>(this.mUri, mContainerHelper.InvokeManager, true, (mChildControlGenericEventsSupport == GenericEventsSupport.None));
      if(this.mVirtualGridCellComboBox == null) 
      {
        throw new Exception("IVirtualGridCellComboBox interface not implemented by broker");
      }
    }

		/// <summary>
		/// Remote grid proxy used by all grid members below; it is assigned only in
		/// InitializeVirtual.
		/// </summary>
		private IVirtualGrid mVirtualGrid;
    /// <summary>
    /// Remote proxy for combo boxes inside grid cells, used only by the IGridCellComboBoxTarget
    /// members.
    /// </summary>
    private IVirtualGridCellComboBox mVirtualGridCellComboBox;
    
    #region DataGrid interface support

		/// <summary>
		/// Returns all the cells in the grid
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Visible), Description("Returns a read-only Data Table containing the contents of the grid.")]
		public virtual DataTable DataTable
		{
			get 
			{ 
				// Nothing is cached, so each read rebuilds the whole table with one remote call
				// per cell. For example, 50 rows by 8 columns costs 400 cell calls, plus 8 header
				// calls and two count calls.
				return this.CreateDataTable(); 
			}
		}

		/// <summary>
		/// Returns all the cells in the grid
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Visible), Description("Returns a read-only Data Table containing the contents of the all cells for given row.")]
		public virtual DataTable GetRowValues(int nRow)
		{
			// nRow is used as the grid row as given, with the same 1-based numbering as the full
			// table, and the result holds exactly one data row.
			return this.CreateDataTable(nRow);
		}

		/// <summary>
		/// Gets the count of columns in the grid.
		/// </summary>
		[Description("Gets the count of columns in the grid.")]
		public int ColumnCount
		{
			get 
			{ 
				// The count is read from the remote grid on every access and is never cached, so
				// it follows columns added or removed while running.
				return this.mVirtualGrid.GetColumnCount(ref this.mObjectId);
			}
		}

		/// <summary>
		/// Gets the count of rows in the grid.
		/// </summary>
		[Description("Gets the count of rows in the grid.")]
		public int RowCount
		{
			get 
			{ 
				// Also read remotely on every access, so it reflects the grid's current row count.
				return this.mVirtualGrid.GetRowCount(ref this.mObjectId);
			}
		}

		/// <summary>
		/// Gets the SelectedCell property which is read only.
		/// </summary>
		public DataGridCell SelectedCell
		{
			get 
			{ 
				// Row and column come from two separate remote calls, so a selection change
				// between them could pair a row and a column from different selections.
				int nRow = this.mVirtualGrid.GetSelectedRow(ref this.mObjectId);
				int nCol = this.mVirtualGrid.GetSelectedColumn(ref this.mObjectId);
				DataGridCell dataGridCell = new DataGridCell(nRow, nCol);
				return dataGridCell;
			}
		}

		/// <summary>
		/// Gets the SelectedRow property which is read only.
		/// </summary>
		public DataTable SelectedCells
		{
			get { return null; }
		}

		/// <summary>
		/// Gets the SelectedCell property which is read only.
		/// </summary>
		public int SelectedRow
		{
			get 
			{ 
				return this.mVirtualGrid.GetSelectedRow(ref this.mObjectId);
			}
		}

		/// <summary>
		/// Gets the SelectedRows property which is read only.
		/// </summary>
		public DataTable SelectedRows
		{
			get { return null; }
		}

		/// <summary>
		/// Gets the MultiSelect property which is read only.
		/// </summary>
		public bool MultiSelect
		{
			get 
			{ 
				// Always reported as true, without asking the remote grid.
				return true;
			}
		}

		/// <summary>
		/// Gets the value of specified cell
		/// </summary>
		/// <param name="row">The row number in which the cell fall [1 based]</param>
		/// <param name="column">The column number in which the cell fall [1 based]</param>
		/// <returns>Value of the cell in the form of string</returns>
		public string GetCellValue(int row, int column)
		{
			// Row and column go to the remote grid unchanged, and CreateDataTable reads cells with
			// this call using 1-based rows and columns.
			return this.mVirtualGrid.GetCellValue(ref this.mObjectId, row, column);
		}

		/// <summary>
		/// Gets the value of specified cell
		/// </summary>
		/// <param name="row">The row number in which the cell fall [1 based]</param>
		/// <param name="column">The column number in which the cell fall [1 based]</param>
		/// <param name="length">number of kept for the current cell</param>
		/// <returns>Value of the cell in the form of string</returns>
		public string GetCellValue(int row, int column,int length)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Gets the value of specified cell
		/// </summary>
		/// <param name="row">The row number in which the cell fall [1 based]</param>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		/// <param name="reason">user reason</param>
		/// <returns>Value of the cell in the form of string</returns>
		public string GetCellValue(int row, string columnName, out string reason)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Gets the column names in the grid
		/// </summary>
		/// <returns>An array of strings representing all the column header names.</returns>
		public string[] GetColumnNames()
		{
			// Collects headers in column order, so index n of the returned array holds header n.
			ArrayList result = new ArrayList();

			// Header indices run from 0 to count-1, unlike the 1-based cell columns. With zero
			// columns the loop is skipped and an empty array is returned.
			int nCnt = this.mVirtualGrid.GetColumnCount(ref this.mObjectId);
			for(int nIdx = 0; nIdx < nCnt; nIdx++)
      {
        // One remote call is made per header.
        result.Add(this.mVirtualGrid.GetColumnHeader(ref this.mObjectId, nIdx));
      }
			return (string[])result.ToArray(typeof(string));
		}

		/// <summary>
		/// Selects the cell which falls on particular row and column
		/// </summary>
		/// <param name="row">The row number in which the cell fall [1 based]</param>
		/// <param name="column">The column number in which the cell fall [1 based]</param>
		public void SelectCell(int row, int column)
		{
			// No range check is made here; the coordinates reach the remote grid exactly as
			// passed.
			this.mVirtualGrid.SelectCell(ref this.mObjectId, row, column);
		}

		/// <summary>
		/// Selects the cell which falls on particular row and column
		/// </summary>
		/// <param name="row">The row number in which the cell fall [1 based]</param>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		public void SelectCell(int row, string columnName)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Selects the cells based on particular cell
		/// </summary>
		/// <param name="cell">DataGridCell object</param>
		public void SelectCell(DataGridCell cell)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Selects the row
		/// </summary>
		/// <param name="row">The row number</param>
		public void SelectRow(int row)
		{
			// The third argument sent to the remote grid is always true from this method.
			this.mVirtualGrid.SelectRow(ref this.mObjectId, row, true);
		}

		/// <summary>
		/// Selects the cell based on provided DataTable
		/// </summary>
		/// <param name="cells">DataTable containing [Row, Column] pairs of DataGridCells to be selected.</param>
		public void SelectCells(DataTable cells)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Selects the cell based on provided string containing mulitple rows
		/// </summary>
		/// <param name="rows">string contining row identifiers seperated by commas. eg: 3,4,5,6</param>
		public void SelectRows(string rows)
		{
			 throw new NotImplementedException();
		}

		/// <summary>
		/// Selects the row based on text value in the particular cell
		/// </summary>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		/// <param name="searchValue">The value to search</param>
		public void SelectRowByText(string columnName, string searchValue)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Clicks the specific cell
		/// </summary>
		/// <param name="row">The row number in which the cell fall [1 based]</param>
		/// <param name="column">The column number in which the cell fall [1 based]</param>
		public void ClickCell(int row, int column)
		{
			// Forwards the coordinates unchanged; the remote grid carries out the click.
			this.mVirtualGrid.ClickCell(ref this.mObjectId, row, column);
		}

		/// <summary>
		/// Clicks the specific cell
		/// </summary>
		/// <param name="row">The row number in which the cell fall [1 based]</param>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		public void ClickCell(int row, string columnName)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Clicks the cell based on text value in the particular cell
		/// </summary>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		/// <param name="searchValue">The value to search</param>
		public void ClickCellByText(string columnName, string searchValue)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Clicks the specific row
		/// </summary>
		/// <param name="row">The row to be clicked</param>
		public void ClickRow(int row)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Double clicks the specific cell
		/// </summary>
		/// <param name="row">The row number in which the cell fall [1 based]</param>
		/// <param name="column">The column number in which the cell fall [1 based]</param>
		public void DoubleClickCell(int row, int column)
		{
			// Forwards the coordinates unchanged, with the same numbering as ClickCell.
			this.mVirtualGrid.DoubleClickCell(ref this.mObjectId, row, column);
		}

		/// <summary>
		/// Double clicks the specific cell
		/// </summary>
		/// <param name="row">The row number in which the cell fall [1 based]</param>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		public void DoubleClickCell(int row, string columnName)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Double clicks the cell based on text value in the particular cell
		/// </summary>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		/// <param name="searchValue">The value to search</param>
		public void DoubleClickCellByText(string columnName, string searchValue)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Double clicks the specific row
		/// </summary>
		/// <param name="row">The row to be clicked</param>
		public void DoubleClickRow(int row)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// RightClicks the specific cell
		/// </summary>
		/// <param name="row">The row number in which the cell fall [1 based]</param>
		/// <param name="column">The column number in which the cell fall [1 based]</param>
		public void RightClickCell(int row, int column)
		{
			((IVirtualControl)this.mVirtualGrid).PerformRightClickXY(ref this.mObjectId, column, row);
		}

		/// <summary>
		/// RightClicks the specific cell
		/// </summary>
		/// <param name="row">The row number in which the cell fall [1 based]</param>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		public void RightClickCell(int row, string columnName)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// RightClicks the cell based on text value in the particular cell
		/// </summary>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		/// <param name="searchValue">The value to search</param>
		public void RightClickCellByText(string columnName, string searchValue)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// RightClicks the specific row
		/// </summary>
		/// <param name="row">The row to be clicked</param>
		public void RightClickRow(int row)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// RightDoubleClicks the specific cell
		/// </summary>
		/// <param name="row">The row number in which the cell fall [1 based]</param>
		/// <param name="column">The column number in which the cell fall [1 based]</param>
		public void RightDoubleClickCell(int row, int column)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// RightDoubleClicks the specific cell
		/// </summary>
		/// <param name="row">The row number in which the cell fall [1 based]</param>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		public void RightDoubleClickCell(int row, string columnName)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// RightDoubleClicks the cell based on text value in the particular cell
		/// </summary>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		/// <param name="searchValue">The value to search</param>
		public void RightDoubleClickCellByText(string columnName, string searchValue)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// RightDoubleClicks the specific row
		/// </summary>
		/// <param name="row">The row to be clicked</param>
		public void RightDoubleClickRow(int row)
		{
			throw new NotImplementedException();
		}

        /// <summary>
        /// Sets the value of specified cell as text
        /// </summary>
        /// <param name="row">The row number in which the cell fall [1 based]</param>
        /// <param name="column">The column number in which the cell fall [1 based]</param>
        public void SetCellValue(int row, int column, string value)
        {
            // The value string is forwarded as it is, with the same row and column numbering as
            // GetCellValue.
            this.mVirtualGrid.SetCellValue(ref this.mObjectId, row, column, value);
        }

        /// <summary>
        /// Sets the value of specified cell
        /// </summary>
        /// <param name="row">The row number in which the cell fall [1 based]</param>
        /// <param name="columnName">The name of the column in which the cell falls</param>
        public void SetCellValue(int row, string columnName, string value)
        {
            throw new NotImplementedException();
        }

		/// <summary>
		/// Selects the row based on text value in the particular cell
		/// </summary>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		/// <param name="searchValue">The value to search</param>
		/// <param name="reason">The runtime failure to a human readable string</param>
		public bool SelectRowByText(string columnName, string searchValue, out string reason)
		{
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// Clicks the cell based on text value in the particular cell
		/// </summary>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		/// <param name="searchValue">The value to search</param>
		/// <param name="reason">The runtime failure to a human readable string</param>
		public bool ClickCellByText(string columnName, string searchValue, out string reason)
		{
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// Double clicks the cell based on text value in the particular cell
		/// </summary>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		/// <param name="searchValue">The value to search</param>
		/// <param name="reason">The runtime failure to a human readable string</param>
		public bool DoubleClickCellByText(string columnName, string searchValue, out string reason)
		{
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// RightClicks the cell based on text value in the particular cell
		/// </summary>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		/// <param name="searchValue">The value to search</param>
		/// <param name="reason">The runtime failure to a human readable string</param>
		public bool RightClickCellByText(string columnName, string searchValue, out string reason)
		{
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// RightDoubleClicks the cell based on text value in the particular cell
		/// </summary>
		/// <param name="columnName">The name of the column in which the cell falls</param>
		/// <param name="searchValue">The value to search</param>
		/// <param name="reason">The runtime failure to a human readable string</param>
		public bool RightDoubleClickCellByText(string columnName, string searchValue, out string reason)
		{
			throw new NotImplementedException();
		}
				
		/// <summary>
		/// Event used to indicate that a grid cell is about to get clicked.
		/// </summary>
		public event DataGridTargetEventHandler CellClicking;

		/// <summary>
		/// Event used to indicate that a grid cell was clicked.
		/// </summary>
		public event DataGridTargetEventHandler CellClicked;

		/// <summary>
		/// Event used to indicate that a grid cell is about to be double clicked.
		/// </summary>
		public event DataGridTargetEventHandler CellDoubleClicking;

		/// <summary>
		/// Event used to indicate that a grid cell has been double clicked.
		/// </summary>
		public event DataGridTargetEventHandler CellDoubleClicked;

		/// <summary>
		/// Event used to indicate that a grid cell is about to be right clicked.
		/// </summary>
		public event DataGridTargetEventHandler CellRightClicking;

		/// <summary>
		/// Event used to indicate that a grid cell has been right clicked.
		/// </summary>
		public event DataGridTargetEventHandler CellRightClicked;

		/// <summary>
		/// Event used to indicate that a grid cell is about to be right double clicked.
		/// </summary>
		public event DataGridTargetEventHandler CellRightDoubleClicking;

		/// <summary>
		/// Event used to indicate that a grid cell has been right double clicked.
		/// </summary>
		public event DataGridTargetEventHandler CellRightDoubleClicked;
        
		/// <summary>
		/// Event used to indicate that a grid cell has changes its selection.
		/// </summary>
		public event DataGridTargetEventHandler SelectionChanged;

        /// <summary>
        /// Event used to indicate that a grid cell value has been changed.
        /// </summary>
        public event DataGridTargetEventHandler CellValueChanged;

        #endregion

    #region IGridCellComboBoxTarget implementation

        /// <summary>
        /// Each combo box member sends row and col together with the grid's ObjectUri to the combo
        /// box proxy, so cells are addressed the same way as in the grid members.
        /// </summary>
        public int GetCount(int row, int col)
      {
        return this.mVirtualGridCellComboBox.GetCount(ref this.mObjectId, row, col);
      }

      public string[] GetItems(int row, int col)
      {
        // Returns whatever array the proxy produces; no copy or filtering is done here.
        return mVirtualGridCellComboBox.GetItems(ref this.mObjectId, row, col);
      }

      public int GetSelectedIndex(int row, int col)
      {
        return this.mVirtualGridCellComboBox.GetSelectedIndex(ref this.mObjectId, row, col);
      }

      public void SetSelectedIndex(int row, int col, int index)
      {
        // index is passed through unchanged and is not checked against GetCount here.
        this.mVirtualGridCellComboBox.SetSelectedIndex(ref this.mObjectId, row, col, index);
      }

      public event EventHandler SelectedIndexChanged;
      public event EventHandler Updated;

    #endregion

		/// <summary>
		/// Builds a table with an Int32 Index column followed by one String column per grid column,
		/// then adds one row per grid row. For example, headers A, B, A over two rows give columns
		/// Index, A, B, A_2. Row 1 then becomes 1, cell(1,1), cell(1,2), cell(1,3).
		/// </summary>
		protected virtual DataTable CreateDataTable()
		{
			// The table takes the target's Name, or a fixed name when Name is null or empty.
			DataTable dtTargetData = string.IsNullOrEmpty(this.Name) ? new DataTable("FarpointSpread25TargetDataTable") : new DataTable(this.Name);
			
			// Both counts are read once before filling, so rows added to the grid during the copy
			// are not included.
			int columns = mVirtualGrid.GetColumnCount(ref this.mObjectId);
			int rows = this.mVirtualGrid.GetRowCount(ref this.mObjectId);

            DataColumn dataColumn;

                // Index fills slot 0 of every row array, so grid cell column c can go straight
                // into slot c below.
                dataColumn = dtTargetData.Columns.Add("Index", System.Type.GetType("System.Int32"));
			
			// Header indices start at 0, so the header read for index col names the table column
			// that is filled from cell column col+1.
			for(int col = 0; col < columns; col++)
			{    
                string sColHeader = this.mVirtualGrid.GetColumnHeader(ref this.mObjectId, col);

                // A repeated header gets its 0-based index appended; for example, a second "Qty"
                // at index 4 becomes "Qty_4". A header equal to "Index" is renamed the same way.
                // The new name is not checked again, so if it also exists DataTable.Columns.Add
                // throws a DuplicateNameException.
                if(dtTargetData.Columns.Contains(sColHeader))
                {
                    sColHeader = sColHeader + "_" + col.ToString();
                    dataColumn = dtTargetData.Columns.Add(sColHeader, System.Type.GetType("System.String"));
                }
                else
                {
                    dataColumn = dtTargetData.Columns.Add(sColHeader, System.Type.GetType("System.String"));
                }

                // The caption is the final, possibly suffixed name, so it equals the column name.
                dataColumn.Caption = sColHeader;
            }

            // build the data table matching the column count | Slow
            for (int row = 1; row <= rows; row++)
            {
                // The array has columns + 1 slots because of the Index column. With zero grid rows
                // this loop never runs, and the table has columns but no rows.
                object[] objCellValues = new object[dtTargetData.Columns.Count];

                objCellValues[0] = row;

                // Cell columns run from 1 to columns, matching 1-based grid numbering, so the
                // 0-based header loop and this loop line up slot for slot.
                for(int col = 1; col <= columns; col++)
                {
                    objCellValues[col] = this.mVirtualGrid.GetCellValue(ref this.mObjectId, row, col);
                }
                // Each row costs one remote call per column, which makes this the slow part for
                // large grids.
                dtTargetData.Rows.Add(objCellValues);
            }
            return dtTargetData;
        }

        /// <summary>
        /// Uses the same column layout as the whole-table builder but fills a single row for
        /// nRowIndex. Captions are not set here, so each one stays at its default, which is the
        /// column name.
        /// </summary>
        protected virtual DataTable CreateDataTable(int nRowIndex)
        {
            DataTable dtTargetData = string.IsNullOrEmpty(this.Name) ? new DataTable("FarpointSpread25TargetDataTable") : new DataTable(this.Name);
            int columns = mVirtualGrid.GetColumnCount(ref this.mObjectId);
            DataColumn dataColumn;

            dataColumn = dtTargetData.Columns.Add("Index", System.Type.GetType("System.Int32"));

            for (int col = 0; col < columns; col++)
            {
                string sColHeader = this.mVirtualGrid.GetColumnHeader(ref this.mObjectId, col);
                
                if (dtTargetData.Columns.Contains(sColHeader))
                {
                    sColHeader = sColHeader + "_" + col.ToString();
                    dataColumn = dtTargetData.Columns.Add(sColHeader, System.Type.GetType("System.String"));
                    
                }
                else
                {
                    dataColumn = dtTargetData.Columns.Add(sColHeader, System.Type.GetType("System.String"));
                }
            }

            // nRowIndex is not checked against RowCount; it goes into the Index slot and to every
            // cell call exactly as given.
            object[] objCellValues = new object[dtTargetData.Columns.Count];
                objCellValues[0] = nRowIndex;

                for (int col = 1; col <= columns; col++)
                {
                    objCellValues[col] = this.mVirtualGrid.GetCellValue(ref this.mObjectId, nRowIndex, col);
                }

                dtTargetData.Rows.Add(objCellValues);

            return dtTargetData;
        }
    }
}
