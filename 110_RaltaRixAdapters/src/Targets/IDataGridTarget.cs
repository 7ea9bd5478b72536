/*
 * Data grid target addressed by row and column, where a column can be an index or a name. It reads
 * and writes cell values as strings, selects cells and rows, and performs each click style on a
 * cell, on a whole row, or on a cell found by searching a column for text. Selection is exposed
 * both as single values and as DataTable sets. Each click style raises an event before and after
 * the action, and there are also selection and value-change events.
 */
using System;
using RaltaRix.DotNetControls;
using System.Data;


namespace RaltaRix.Adapters.Targets
{
    //Cells are represented by strings as Cell type is not serializable across domains (and VB6/COM!)
    //Cells where type is a special kind of Cell is represented by combination of control type under test (i.e. GridCellComboBoxTarget 
    //and associated value (i.e. Selected Combo Value).

    public interface IDataGridTarget : IControlTarget
    {
        int RowCount { get; }
        int ColumnCount { get; }
        DataGridCell SelectedCell { get; }
        /// <summary>
        /// Sets of selected cells and rows come back as DataTables, and SelectCells takes a
        /// DataTable as well.
        /// </summary>
        DataTable SelectedCells { get; }
        int SelectedRow { get; }
        DataTable SelectedRows { get; }
        bool MultiSelect { get; }
        string GetCellValue(int row, int column);
        string GetCellValue(int row, int column, int length);
        /// <summary>
        /// Unlike the index overloads, the lookup by column name also returns a reason string
        /// through an out parameter.
        /// </summary>
        string GetCellValue(int row, string columnName, out string reason);
        string[] GetColumnNames();


        void SelectCell(int row, int column);
        void SelectCell(int row, string columnName);
        /// <summary>
        /// Takes a DataGridCell, the same type SelectedCell returns.
        /// </summary>
        void SelectCell(DataGridCell cell);
        void SelectRow(int row);
        void SelectCells(DataTable cells);

        void SelectRows(string rows); //rows is string because COM automation API do not recognize DataRowCollection
        /// <summary>
        /// These void ByText methods return nothing; the overloads that follow the value setters
        /// take an out reason and return whether the text was found.
        /// </summary>
        void SelectRowByText(string columnName, string searchValue);
        void ClickCell(int row, int column);
        void ClickCell(int row, string columnName);
        void ClickCellByText(string columnName, string searchValue);
        void ClickRow(int row);
        
        void DoubleClickCell(int row, int column);
        void DoubleClickCell(int row, string columnName);
        void DoubleClickCellByText(string columnName, string searchValue);
        
        void DoubleClickRow(int row);

        void RightClickCell(int row, int column);
        void RightClickCell(int row, string columnName);
        void RightClickCellByText(string columnName, string searchValue);
        void RightClickRow(int row);
        /// <summary>
        /// Right double click comes in the same four forms as the other click kinds: by index, by
        /// column name, by search text and by whole row.
        /// </summary>
        void RightDoubleClickCell(int row, int column);
        void RightDoubleClickCell(int row, string columnName);
        void RightDoubleClickCellByText(string columnName, string searchValue);
        void RightDoubleClickRow(int row);
 
        /// <summary>
        /// Values are written as strings, the same form in which cells are read.
        /// </summary>
        void SetCellValue(int row, int column, string value);
        void SetCellValue(int row, string columnName, string value);


        /// <summary>
        /// Selects the row by text.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="searchValue">The search value.</param>
        /// <param name="reason">Reason for failure which can be found off of the return value.</param>
        /// <returns>
        /// True if the cell was located by searching for the text.  
        /// Otherwise false and contains the reason for failure.
        /// </returns>
        bool SelectRowByText(string columnName, string searchValue, out string reason);

        /// <summary>
        /// Clicks the cell by text.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="searchValue">The search value.</param>
        /// <param name="reason">Reason for failure which can be found off of the return value.</param>
        /// <returns>
        /// True if the cell was located by searching for the text.  
        /// Otherwise false and contains the reason for failure.
        /// </returns>
        bool ClickCellByText(string columnName, string searchValue, out string reason);

        /// <summary>
        /// Double Clicks the cell by text.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="searchValue">The search value.</param>
        /// <param name="reason">Reason for failure which can be found off of the return value.</param>
        /// <returns>
        /// True if the cell was located by searching for the text.  
        /// Otherwise false and contains the reason for failure.
        /// </returns>
        bool DoubleClickCellByText(string columnName, string searchValue, out string reason);

        /// <summary>
        /// Right Clicks the cell by text.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="searchValue">The search value.</param>
        /// <param name="reason">Reason for failure which can be found off of the return value.</param>
        /// <returns>
        /// True if the cell was located by searching for the text.  
        /// Otherwise false and contains the reason for failure.
        /// </returns>
        bool RightClickCellByText(string columnName, string searchValue, out string reason);

        /// <summary>
        /// Right Double Clicks the cell by text.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="searchValue">The search value.</param>
        /// <param name="reason">Reason for failure which can be found off of the return value.</param>
        /// <returns>
        /// True if the cell was located by searching for the text.  
        /// Otherwise false and contains the reason for failure.
        /// </returns>
        bool RightDoubleClickCellByText(string columnName, string searchValue, out string reason);

        /// <summary>
        /// The before-and-after pairs share DataGridTargetEventHandler rather than the
        /// CancelEventHandler used for clicks on the base control target.
        /// </summary>
        event DataGridTargetEventHandler CellClicking;
        event DataGridTargetEventHandler CellClicked;
        event DataGridTargetEventHandler CellDoubleClicking;
        event DataGridTargetEventHandler CellDoubleClicked;
        event DataGridTargetEventHandler CellRightClicking;
        event DataGridTargetEventHandler CellRightClicked;
        event DataGridTargetEventHandler CellRightDoubleClicking;
        event DataGridTargetEventHandler CellRightDoubleClicked;
        /// <summary>
        /// Selection and value changes use the same handler type as the cell click events.
        /// </summary>
        event DataGridTargetEventHandler SelectionChanged;
        event DataGridTargetEventHandler CellValueChanged;
    }
}
