/*
 * Cell-level grid contract addressed by integer row and column, with selection, editing, scrolling
 * into view and three IpcAsync cell events.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("70215E18-81CD-483b-B972-6E02A4DB7766")]
    public interface IVirtualGrid : IVirtualControl
    {
        int GetRowCount(ref ObjectUri o);
        int GetColumnCount(ref ObjectUri o);
        int GetSelectedRow(ref ObjectUri o);
        int GetSelectedColumn(ref ObjectUri o);
        string GetCellValue(ref ObjectUri o, int row, int column);
        string GetColumnHeader(ref ObjectUri o, int column);
        /// <summary>
        /// Converts header text into the column index that the other members take.
        /// </summary>
        int GetColumnIndexByHeader(ref ObjectUri o, string header);
        /// <summary>
        /// IVirtualSynchronousGrid repeats these mutating members with a trailing event name.
        /// </summary>
        void SetCellValue(ref ObjectUri o, int row, int column, string value);
        void ClickCell(ref ObjectUri o, int row, int column);
        void DoubleClickCell(ref ObjectUri o, int row, int column);
        void SelectCell(ref ObjectUri o, int row, int column);
        /// <summary>
        /// SelectRow and SelectColumn take a bool value next to the index, which SelectCell does
        /// not.
        /// </summary>
        void SelectRow(ref ObjectUri o, int row, bool value);
        void SelectColumn(ref ObjectUri o, int column, bool value);
        void EnsureVisible(ref ObjectUri o, int row, int column);

        [IpcAsync]
        event VirtualGridCellEventDelegate GridCellClicked;
        [IpcAsync]
        event VirtualGridCellEventDelegate GridCellDoubleClicked;
        [IpcAsync]
        event VirtualGridCellEventDelegate GridCellSelected;
    }
}
