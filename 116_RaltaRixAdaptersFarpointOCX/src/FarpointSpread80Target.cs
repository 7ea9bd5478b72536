/*
 * Presents a Spread grid running in another process as a data grid target. It forwards queries,
 * clicks, selection and cell edits through two IPC proxies that InitializeVirtual creates, so
 * InitializeVirtual must run before any grid or combo box member is used. Every remote call shares
 * the mObjectId field, passed by reference so the callee can update it for later calls.
 * CreateDataTable builds grid snapshots with one remote call per header and one per cell. The
 * GridCellClicked event relays remote click notifications to local handlers, and it holds a
 * subscription on the proxy only while at least one local handler exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.DotNetControls;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using DataGridCell = RaltaRix.DotNetControls.DataGridCell;

namespace RaltaRix.Adapters.FarpointOCX
{
    /// <summary>
    /// Joins the virtual container base with the grid and cell combo box target contracts. The
    /// Designer attribute gives the designer as assembly-qualified strings, so that type is found
    /// by name at design time rather than through a compile-time reference.
    /// </summary>
    [ToolboxBitmap(typeof(DataGridView))]
    [Designer("RaltaRix.Adapters.FarpointOCX.Design.FarpointSpread80Designer,RaltaRix.Adapters.FarpointOCX.Design",
        @"RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class FarpointSpread80Target : Virtual.VirtualControlContainer, IDataGridTarget, IGridCellComboBoxTarget
    {

        /// <summary>
        /// Identity of the remote grid object. InitializeVirtual rebuilds it from mUri, and every
        /// proxy call takes it by ref, so a change made by one callee is seen by all later calls.
        /// </summary>
        protected ObjectUri mObjectId;
        /// <summary>
        /// Proxy for grid operations. It is null until InitializeVirtual assigns it, so any grid
        /// member called earlier throws NullReferenceException.
        /// </summary>
        IVirtualGrid mVirtualGrid;
        /// <summary>
        /// Proxy for combo boxes hosted in grid cells. The IGridCellComboBoxTarget members use it;
        /// the rest of the grid members do not.
        /// </summary>
        IVirtualGridCellComboBox mVirtualGridCellComboBox;

        /// <summary>
        /// Sentinel keys for the base class handler store. They are compared by reference, so each
        /// must stay a distinct static instance.
        /// </summary>
        protected static readonly object GridCellClickedEvent = new object();
        protected static readonly object GridCellDoubleClickedEvent = new object();
        protected static readonly object GridCellSelectedEvent = new object();

        /// <summary>
        /// Setup for accessing remote application grid through IVirtualGrid 
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.AdapterSDK)]
        public void InitializeVirtual()
        {
            // reset mObjectId
            mObjectId = new ObjectUri(mUri.ObjectId);
            // check if the interface is implemented
            mVirtualGrid = RaltaRixIPCProxy.CreateProxy<IVirtualGrid>(mUri, mContainerHelper.InvokeManager, true, false);
            // A null proxy means the broker does not provide the interface. Failing here with a
            // clear message stops later members from failing with a bare null reference.
            if (mVirtualGrid == null) throw new Exception("IVirtualGrid interface not implemented by broker");

            // The last argument is true only when child-control generic events are set to None.
            // The grid proxy above always passes false in that position.
            mVirtualGridCellComboBox = RaltaRixIPCProxy.CreateProxy<IVirtualGridCellComboBox>(mUri,
                mContainerHelper.InvokeManager, true, mChildControlGenericEventsSupport == GenericEventsSupport.None);

            // check if the interface is implemented
            if (mVirtualGridCellComboBox == null) throw new Exception("IVirtualGridCellComboBox interface not implemented by broker");
        }

        #region "Virtual Grid"

        #region " Properties "

        /// <summary>
        /// Returns a read-only Data Table containing the contents of the grid.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        MemberVisibility(MemberVisibilityLevel.Core),
        Description("Returns a read-only Data Table containing the contents of the grid.")
        ]
        public virtual DataTable DataTable
        {
            // Builds a new table on every get, so each read costs remote calls. For 3 columns and
            // 2 rows that is 2 count calls, 3 header calls and 6 cell calls, 11 in all.
            get { return CreateDataTable(); }
        }

        /// <summary>
        /// Returns a read-only Data Table containing the contents of the all cells 
        /// for given row.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        MemberVisibility(MemberVisibilityLevel.Core),
        Description("Returns a read-only Data Table containing the contents of the all cells for given row.")
        ]
        public virtual DataTable GetRowValues(int nRow)
        {
            // Same column layout as DataTable but holding one row. nRow is passed to the remote
            // grid as given, with no range check here.
            return CreateDataTable(nRow);
        }
        /// <summary>
        /// Gets the count of columns in the grid.
        /// </summary>
        [Description("Gets the count of columns in the grid.")]
        public int ColumnCount
        {
            // Queried remotely on each access; the value is not cached, so it reflects the grid at
            // the moment of the call.
            get { return mVirtualGrid.GetColumnCount(ref mObjectId); }
        }

        /// <summary>
        /// Gets the count of rows in the grid.
        /// </summary>
        [Description("Gets the count of rows in the grid.")]
        public int RowCount
        {
            // Remote query on every access; loops that test RowCount each pass make one remote
            // call per test.
            get { return mVirtualGrid.GetRowCount(ref mObjectId); }
        }

        /// <summary>
        /// Gets a reference to the current cell.
        /// </summary>
        public DataGridCell SelectedCell
        {
            get
            {
                // The row and column come from two separate remote calls, one after the other.
                int curRow = mVirtualGrid.GetSelectedRow(ref mObjectId);
                int curCol = mVirtualGrid.GetSelectedColumn(ref mObjectId);
                return new DataGridCell(curRow, curCol);
            }
        }

        /// <summary>
        /// Gets all selected cells in the list
        /// </summary>
        public DataTable SelectedCells { get; }

        /// <summary>
        /// The index of the current row in the grid.
        /// </summary>
        public int SelectedRow
        {
            // Same remote query that SelectedCell uses for its row, without the column.
            get { return mVirtualGrid.GetSelectedRow(ref mObjectId); }
        }

        /// <summary>
        /// Gets all selected rows in the list
        /// </summary>
        public DataTable SelectedRows => null;

        /// <summary>
        /// Gets a value that specifies whether multiple rows can be selected at once.
        /// </summary>
        public bool MultiSelect
        {
            // Constant; it is not read from the remote grid.
            get { return true; }
        }

        #endregion

        #region " Commands "

        /// <summary>
        /// Shows context menu item for given collumn and row co-ordinates
        /// </summary>
        public void ShowContextMenu(int x_asCol, int y_asRow)
        {
            // Coordinates go to the remote grid unchanged; the parameter names mark x as the
            // column and y as the row.
            mVirtualGrid.ShowContextMenuXY(ref mObjectId, x_asCol, y_asRow);
        }


        /// <summary>
        /// Gets the text associated with the specified cell.   
        /// </summary>
        /// <returns>The text associated with a cell as a string.</returns>
        public string GetCellValue(int row, int column)
        {
            // Row and column are forwarded unchanged, and the string the remote grid returns is
            // passed straight back.
            return mVirtualGrid.GetCellValue(ref mObjectId, row, column);
        }

        public string GetCellValue(int row, int column, int length)
        {
            throw new NotImplementedException();
        }

        public string GetCellValue(int row, string columnName, out string reason)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the names of all columns in the grid.  Columns with no header will have 
        /// an empty string for their name.
        /// </summary>
        public string[] GetColumnNames()
        {
            // Makes one count call, then one header call per column in column order. A grid with
            // zero columns yields an empty array.
            List<string> GetColumnHeaderList = new List<string>();

            int SpreadColumnCount = mVirtualGrid.GetColumnCount(ref mObjectId);
            for (int i = 0; i < SpreadColumnCount; i++)
            {
                GetColumnHeaderList.Add(mVirtualGrid.GetColumnHeader(ref mObjectId, i));
            }
            return GetColumnHeaderList.ToArray();
        }

        /// <summary>
        /// Sets the specified cell as the current active cell.
        /// </summary>
        public void SelectCell(int row, int column)
        {
            // Sends the indices unchanged to the remote grid, with no local bounds check.
            mVirtualGrid.SelectCell(ref mObjectId, row, column);
        }

        /// <summary>
        /// Sets the specified cell as the current active cell.
        /// </summary>
        public void SelectCell(int row, string columnName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets the specified cell as the current active cell.
        /// </summary>
        public void SelectCell(DataGridCell cell)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets the specified row as the current row in the grid.
        /// </summary>
        /// <param name="row">Index of the row to make current.</param>
        public void SelectRow(int row)
        {
            // The third argument to the remote SelectRow is always true from this method.
            mVirtualGrid.SelectRow(ref mObjectId, row, true);
        }


        /// <summary>
        /// Select the specified cells.
        /// </summary>
        public void SelectCells(DataTable cells)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Select the specified rows.
        /// </summary>
        public void SelectRows(string rows)
        {
            throw new NotImplementedException();
        }

        public void SelectRowByText(string columnName, string searchValue)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Clicks a cell.
        /// </summary>
        /// <param name="row">0-based index of the row containing the cell.</param>
        /// <param name="column">0-based index of the column containing the cell.</param>
        public void ClickCell(int row, int column)
        {
            // The click happens on the remote grid through the proxy. This method raises none of
            // the local Cell events itself.
            mVirtualGrid.ClickCell(ref mObjectId, row, column);
        }

        /// <summary>
        /// Clicks a cell.
        /// </summary>
        /// <param name="row">0-based index of the row containing the cell.</param>
        /// <param name="columnName">Name of the column containing the cell.</param>
        public void ClickCell(int row, string columnName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Clicks a cell.
        /// </summary>
        public void ClickCellByText(string columnName, string searchValue)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Performs a single-click on the row indicator for the specified row.
        /// </summary>
        public void ClickRow(int row)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Double-clicks a cell.
        /// </summary>
        /// <param name="row">0-based index of the row containing the cell.</param>
        /// <param name="column">0-based index of the column containing the cell.</param>
        public void DoubleClickCell(int row, int column)
        {
            // Sent as one remote double-click; this method sends no separate single click first.
            mVirtualGrid.DoubleClickCell(ref mObjectId, row, column);
        }

        /// <summary>
        /// Double-clicks a cell.
        /// </summary>
        /// <param name="row">0-based index of the row containing the cell.</param>
        /// <param name="columnName">Name of the column containing the cell.</param>
        public void DoubleClickCell(int row, string columnName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Double-clicks a cell.
        /// </summary>
        public void DoubleClickCellByText(string columnName, string searchValue)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Performs a double-click on the row indicator for the specified row.
        /// </summary>
        public void DoubleClickRow(int row)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Right-clicks a cell.
        /// </summary>
        /// <param name="row">0-based index of the row containing the cell.</param>
        /// <param name="column">0-based index of the column containing the cell.</param>
        public void RightClickCell(int row, int column)
        {
            // Column is passed before row because the remote call takes x then y, the same
            // column-as-x convention that ShowContextMenu uses.
            mVirtualGrid.PerformRightClickXY(ref mObjectId, column, row);
        }

        /// <summary>
        /// Right-clicks a cell.
        /// </summary>
        /// <param name="row">0-based index of the row containing the cell.</param>
        /// <param name="columnName">Name of the column containing the cell.</param>
        public void RightClickCell(int row, string columnName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Right-clicks a cell.
        /// </summary>
        public void RightClickCellByText(string columnName, string searchValue)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Performs a single-right-click on the row indicator for the specified row.
        /// </summary>
        public void RightClickRow(int row)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Performs a right-double-click on the specified cell.
        /// </summary>
        public void RightDoubleClickCell(int row, int column)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Performs a right-double-click on the specified cell.
        /// </summary>
        public void RightDoubleClickCell(int row, string columnName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Performs a right-double-click on the specified cell.
        /// </summary>
        public void RightDoubleClickCellByText(string columnName, string searchValue)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Performs a right-double-click on the row indicator for the specified row.
        /// </summary>
        public void RightDoubleClickRow(int row)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets the value of the specified cell.
        /// </summary>
        ///<remarks>This method supports the transmission of null. See 'Supporting Nulls' in the SDK Developer Guide.</remarks>
        public void SetCellValue(int row, int column, string value)
        {
            // The value is forwarded unchanged, null included, as the remarks describe.
            mVirtualGrid.SetCellValue(ref mObjectId, row, column, value);
        }


        /// <summary>
        /// Sets the value of the specified cell.
        /// </summary>
        ///<remarks>This method supports the transmission of null. See 'Supporting Nulls' in the SDK Developer Guide.</remarks>
        public void SetCellValue(int row, string columnName, string value)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region " Reason "
        /// <summary>
        /// Select the row with the given text in the specified column.
        /// </summary>
        public bool SelectRowByText(string columnName, string searchValue, out string reason)
        {
            throw new NotImplementedException();

        }

        /// <summary>
        /// Performs a single-click on the cell with the given text in the specified column.
        /// </summary>
        public bool ClickCellByText(string columnName, string searchValue, out string reason)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Performs a double-click on the cell with the given text in the specified column.
        /// </summary>

        public bool DoubleClickCellByText(string columnName, string searchValue, out string reason)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Performs a right-click on the cell with the given text in the specified column.
        /// </summary>
        public bool RightClickCellByText(string columnName, string searchValue, out string reason)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Performs a right-double-click on the cell with the given text in the specified column.
        /// </summary>
        public bool RightDoubleClickCellByText(string columnName, string searchValue, out string reason)
        {
            throw new NotImplementedException();
        }
        #endregion

        #endregion

        #region "Events"

        public event VirtualGridCellEventDelegate GridCellDoubleClicked;
        public event VirtualGridCellEventDelegate GridCellSelected;

        /// <summary>
        /// Fires when a cell is clicked
        /// </summary>
        public event DataGridTargetEventHandler CellClicked;

        /// <summary>
        /// Fires immediately before a cell is clicked
        /// </summary>
        public event DataGridTargetEventHandler CellClicking;

        /// <summary>
        /// Fires immediately before a cell is double-clicked
        /// </summary>
        public event DataGridTargetEventHandler CellDoubleClicking;

        /// <summary>
        /// Fires when a cell is double-clicked
        /// </summary>
        public event DataGridTargetEventHandler CellDoubleClicked;

        /// <summary>
        /// Fires immediately before a cell is right-clicked
        /// </summary>
        public event DataGridTargetEventHandler CellRightClicking;

        /// <summary>
        /// Fires when a cell is right-clicked
        /// </summary>
        public event DataGridTargetEventHandler CellRightClicked;

        /// <summary>
        /// Fires immediately before a cell is right-double-clicked
        /// </summary>
        public event DataGridTargetEventHandler CellRightDoubleClicking;

        /// <summary>
        /// Fires when a cell is right-double-clicked
        /// </summary>
        public event DataGridTargetEventHandler CellRightDoubleClicked;

        /// <summary>
        /// Fires when the selection changes.
        /// </summary>
        public event DataGridTargetEventHandler SelectionChanged;

        /// <summary>
        /// Fires when the value of a cell is changed by the user, typically caused
        /// by user input.
        /// </summary>
        public event DataGridTargetEventHandler CellValueChanged;

        /// <summary>
        /// Called when [grid cell clicked].
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        protected virtual bool GridCellClickedEventHandler(int row, int column)
        {
            // Calls every local handler stored under GridCellClickedEvent, wrapping the row and
            // column from the remote notification in GridEventArgs. The false result goes back to
            // the proxy that invoked this delegate.
            FireEvent(GridCellClickedEvent, new GridEventArgs(row, column));
            return false;
        }
        /// <summary>
        /// Occurs when a cell in the grid is clicked.
        /// </summary>
        [Description("Occurs when a cell in the grid is clicked.")]
        public event GridTargetEventHandler GridCellClicked
        {
            add
            {
                // Subscribes to the proxy just before the first local handler is stored, so one
                // remote subscription serves all local handlers.
                if (!IsEventHandlerRegister(GridCellClickedEvent))
                    mVirtualGrid.GridCellClicked += new VirtualGridCellEventDelegate(GridCellClickedEventHandler);
                AddEventHandler(GridCellClickedEvent, value);
            }
            remove
            {
                // Removes the handler first, then checks, so the remote subscription is dropped
                // only when the last local handler is gone. The new delegate still matches the one
                // added earlier because delegate equality compares target and method.
                RemoveEventHandler(GridCellClickedEvent, value);
                if (!IsEventHandlerRegister(GridCellClickedEvent))
                    mVirtualGrid.GridCellClicked -= new VirtualGridCellEventDelegate(GridCellClickedEventHandler);
            }
        }
        #endregion

        #region "IGridCellComboBoxTarget implementation"
        /// <summary>
        /// Method to get total item count in a combo box in a grid cell.
        /// </summary>
        public int GetCount(int row, int col)
        {
            // The combo box members go through the second proxy with the same shared mObjectId;
            // row and col are forwarded unchanged.
            return mVirtualGridCellComboBox.GetCount(ref mObjectId, row, col);
        }

        /// <summary>
        /// Method to get list of items in a combo box in a grid cell.
        /// </summary>
        public string[] GetItems(int row, int col)
        {
            // Returns the remote array as delivered. Its length is fetched independently of
            // GetCount, in a separate call.
            return mVirtualGridCellComboBox.GetItems(ref mObjectId, row, col);
        }

        /// <summary>
        /// Method to get selected item index in a combo box in a grid cell.
        /// </summary>
        public int GetSelectedIndex(int row, int col)
        {
            // The index comes straight from the remote combo box, with no local mapping.
            return mVirtualGridCellComboBox.GetSelectedIndex(ref mObjectId, row, col);
        }

        /// <summary>
        /// Method to set selected item index in a combo box in a grid cell.
        /// </summary>
        public void SetSelectedIndex(int row, int col, int index)
        {
            // index is forwarded without being checked against GetCount.
            mVirtualGridCellComboBox.SetSelectedIndex(ref mObjectId, row, col, index);
        }

        ///<summary>
        ///Occurs when the selection index of the cell combo box changes.
        ///</summary>
        public event EventHandler SelectedIndexChanged;
        #endregion

        #region "setter events"
        public event EventHandler Updated;

        #endregion

        #region Helper Methods

        /// <summary>
        /// Creates a DataTable that represents the Spread grid control.
        /// </summary>
        /// <returns>DataTable that represents the Spread grid control.</returns>
        protected virtual DataTable CreateDataTable()
        {
            // The table takes the control's Name, or a fixed name when Name is null or empty.
            DataTable dataTable = string.IsNullOrEmpty(Name)
                ? new DataTable("FarpointSpread80TargetDataTable") : new DataTable(Name);

            // The counts are read once, so the loops below use a fixed shape even if the remote
            // grid changes during the build.
            int SpreadColumnCount = mVirtualGrid.GetColumnCount(ref mObjectId);
            int SpreadRowCount = mVirtualGrid.GetRowCount(ref mObjectId);
            // Column 0 is always Index, so grid column i sits at table position i + 1. That offset
            // is why the caption is set on Columns[i + 1].
            dataTable.Columns.Add("Index", typeof(int));

            for (int i = 0; i < SpreadColumnCount; i++)
            {
                // Headers are requested with 0-based column indices.
                string columnName = mVirtualGrid.GetColumnHeader(ref mObjectId, i);
                //if duplicated column names then modify the column appending _column index
                if (dataTable.Columns.Contains(columnName))
                {
                    // A repeated header gets its grid column index appended: headers A, B, A
                    // become A, B, A_2. A header equal to Index also counts as a repeat, so a
                    // first column headed Index becomes Index_0.
                    columnName = String.Concat(columnName, "_", i.ToString());
                    DataColumn column1 = dataTable.Columns.Add(columnName, typeof(String));
                }
                else
                {
                    DataColumn column1 = dataTable.Columns.Add(columnName, typeof(String));
                }

                (dataTable.Columns[i + 1]).Caption = columnName;
            }

            // Index values run from 1 to the row count. The same counters i and j go to
            // GetCellValue, so with 2 rows and 3 columns the calls run from (1,1) to (2,3).
            for (int i = 1; i <= SpreadRowCount; i++)
            {
                // Sized from the table's column count, which is SpreadColumnCount + 1, so arr[j]
                // fits for every j up to SpreadColumnCount.
                object[] arr = new object[dataTable.Columns.Count];
                arr[0] = i;
                for (int j = 1; j <= SpreadColumnCount; j++)
                {
                    arr[j] = mVirtualGrid.GetCellValue(ref mObjectId, i, j);
                }
                // Rows.Add maps array elements to columns by position: arr[0] fills Index and
                // arr[j] fills table column j.
                dataTable.Rows.Add(arr);
            }

            // An empty grid gives a table with only the Index column and no rows.
            return dataTable;
        }

        /// <summary>
        /// Creates a DataTable that represents the Spread grid control row.
        /// </summary>
        /// <returns>DataTable that represents the Spread grid control row.</returns>
        protected virtual DataTable CreateDataTable(int nRowIndex)
        {
            // Uses the same naming fallback and header de-duplication as the whole-grid version,
            // but leaves captions at their defaults.
            DataTable dataTable = string.IsNullOrEmpty(Name)
                ? new DataTable("FarpointSpread80TargetDataTable")
                : new DataTable(Name);

            // Only the column count is fetched; the row count is not needed for a single row.
            int SpreadColumnCount = mVirtualGrid.GetColumnCount(ref mObjectId);
            dataTable.Columns.Add("Index", typeof(int));
            for (int i = 0; i < SpreadColumnCount; i++)
            {
                string columnName = mVirtualGrid.GetColumnHeader(ref mObjectId, i);

                //if duplicated column names then modify the column appending _column index
                if (dataTable.Columns.Contains(columnName))
                {
                    columnName = String.Concat(columnName, "_", i.ToString());
                    dataTable.Columns.Add(columnName, typeof(String));
                }
                else
                {
                    dataTable.Columns.Add(columnName, typeof(String));
                }
            }

            // One slot per table column: Index plus one per grid column.
            object[] arr = new object[dataTable.Columns.Count];
            // Index holds the requested row number itself, and that same number is used for every
            // cell fetch below.
            arr[0] = nRowIndex;
            for (int j = 1; j <= SpreadColumnCount; j++)
            {
                // Column indices run from 1 to the column count, the same scheme the whole-grid
                // version uses.
                arr[j] = mVirtualGrid.GetCellValue(ref mObjectId, nRowIndex, j);
            }
            dataTable.Rows.Add(arr);

            // The table always has exactly one row whatever nRowIndex is, unless a remote call
            // throws first.
            return dataTable;
        }
        #endregion
    }

}
