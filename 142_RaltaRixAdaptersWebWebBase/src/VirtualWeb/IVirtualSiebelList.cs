using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Virtual.Web.Interfaces;

namespace RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces
{
    /// <summary>
    /// A list applet of Siebel Open UI: its rows, columns and cells, scrolling, and the events it raises before a change (returning true cancels it).
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualSiebelList : IVirtualHtmlElement
    {
        string GetAppletName(ref ObjectUri o);
        int GetRows(ref ObjectUri o);
        int GetDisplayRows(ref ObjectUri o);
        int GetColumns(ref ObjectUri o);
        string GetHeading(ref ObjectUri o, int column);
        int GetColumnFromHeading(ref ObjectUri o, string heading);
        int GetActiveRow(ref ObjectUri o);
        void SetActiveRow(ref ObjectUri o, int row);
        void SetActiveCell(ref ObjectUri o, int row, int column);
        string GetSelectedRows(ref ObjectUri o);
        void SetSelectedRows(ref ObjectUri o, string rows);
        string GetCellValue(ref ObjectUri o, int row, int column);
        string GetCellEditValue(ref ObjectUri o, int row, int column);
        void SetCellValue(ref ObjectUri o, int row, int column, string value);
        void CellPerformClick(ref ObjectUri o, int row, int column);
        void CellLinkPerformClick(ref ObjectUri o, int row, int column);
        void CellShowPopup(ref ObjectUri o, int row, int column);
        void CellExpandCollapseRow(ref ObjectUri o, int row, int column);
        void RemoveFocus(ref ObjectUri o);
        void LineUp(ref ObjectUri o);
        void LineDown(ref ObjectUri o);
        void PageUp(ref ObjectUri o);
        void PageDown(ref ObjectUri o);
        [IpcAsync]
        event VirtualEventDelegate BeforeFirstLine;
        [IpcAsync]
        event VirtualEventDelegate BeforeLastLine;
        [IpcAsync]
        event VirtualEventDelegate BeforeLineUp;
        [IpcAsync]
        event VirtualEventDelegate BeforeLineDown;
        [IpcAsync]
        event VirtualEventDelegate BeforePageUp;
        [IpcAsync]
        event VirtualEventDelegate BeforePageDown;
        [IpcAsync]
        event SiebelListCellCancelEventHandler ClickingCell;
        [IpcAsync]
        event SiebelListCellCancelEventHandler ClickingCellLink;
        [IpcAsync]
        event SiebelListCellCancelEventHandler CellControlFocusing;
        [IpcAsync]
        event SiebelListCellCancelEventHandler CellControlLosingFocus;
        [IpcAsync]
        event SiebelListCellCancelEventHandler CellControlDisplayingPopup;
        [IpcAsync]
        event SiebelListRowCancelEventHandler ActiveRowChanging;
        [IpcAsync]
        event SiebelListColumnSortCancelEventHandler SortingColumn;
    }
}
