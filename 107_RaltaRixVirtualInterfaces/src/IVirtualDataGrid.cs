/*
 * Addresses data grid cells in four ways for reading, selecting, clicking and editing: by row and
 * column index, by row and column name, by column name and search value with no row, or by whole
 * row. Each of the four click kinds (click, double click, right click and right double click)
 * offers all four forms. Clicks, selection and value changes are announced by IpcAsync events that
 * share VirtualDataGridCellEventDelegate.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("61D89558-A159-4ED5-997F-902286B150EB")]
    public interface IVirtualDataGrid : IVirtualControl
    {
        string GetCellValue(ref ObjectUri o, int row, int column);
        /// <summary>
        /// The ByColumnName members take a column name string in place of the integer column index.
        /// </summary>
        string GetCellValueByColumnName(ref ObjectUri o, int row, string columnName);
        string[] GetColumnNames(ref ObjectUri o);
        int GetSelectedRow(ref ObjectUri o);

        void SelectCell(ref ObjectUri o, int row, int column);
        void SelectCellByColumnName(ref ObjectUri o, int row, string columnName);
        void SelectRow(ref ObjectUri o, int row);
        /// <summary>
        /// Rows are passed as one string rather than as an int array, unlike the single int that
        /// SelectRow takes.
        /// </summary>
        void SelectRows(ref ObjectUri o, string rows);
        void SelectRowByText(ref ObjectUri o, string columnName, string searchValue);

        void ClickCell(ref ObjectUri o, int row, int column);
        void ClickCellByColumnName(ref ObjectUri o, int row, string columnName);
        /// <summary>
        /// The ByText forms take a column name and a search value, and no row index.
        /// </summary>
        void ClickCellByText(ref ObjectUri o, string columnName, string searchValue);
        void ClickRow(ref ObjectUri o, int row);

        void DoubleClickCell(ref ObjectUri o, int row, int column);
        void DoubleClickCellByColumnName(ref ObjectUri o, int row, string columnName);
        void DoubleClickCellByText(ref ObjectUri o, string columnName, string searchValue);
        void DoubleClickRow(ref ObjectUri o, int row);

        void RightClickCell(ref ObjectUri o, int row, int column);
        void RightClickCellByColumnName(ref ObjectUri o, int row, string columnName);
        void RightClickCellByText(ref ObjectUri o, string columnName, string searchValue);
        void RightClickRow(ref ObjectUri o, int row);

        void RightDoubleClickCell(ref ObjectUri o, int row, int column);
        void RightDoubleClickCellByColumnName(ref ObjectUri o, int row, string columnName);
        void RightDoubleClickCellByText(ref ObjectUri o, string columnName, string searchValue);
        void RightDoubleClickRow(ref ObjectUri o, int row);

        /// <summary>
        /// Cell values are written as strings, the same type in which GetCellValue reads them.
        /// </summary>
        void SetCellValue(ref ObjectUri o, int row, int column, string value);
        void SetCellValueByColumnName(ref ObjectUri o, int row, string columnName, string value);

        [IpcAsync]
        event VirtualDataGridCellEventDelegate CellClicking;
        [IpcAsync]
        event VirtualDataGridCellEventDelegate CellClicked;
        [IpcAsync]
        event VirtualDataGridCellEventDelegate CellDoubleClicking;
        [IpcAsync]
        event VirtualDataGridCellEventDelegate CellDoubleClicked;
        [IpcAsync]
        event VirtualDataGridCellEventDelegate CellRightClicking;
        [IpcAsync]
        event VirtualDataGridCellEventDelegate CellRightClicked;
        [IpcAsync]
        event VirtualDataGridCellEventDelegate CellRightDoubleClicking;
        [IpcAsync]
        event VirtualDataGridCellEventDelegate CellRightDoubleClicked;
        [IpcAsync]
        event VirtualDataGridCellEventDelegate SelectionChanged;
        [IpcAsync]
        event VirtualDataGridCellEventDelegate CellValueChanged;
    }
}
