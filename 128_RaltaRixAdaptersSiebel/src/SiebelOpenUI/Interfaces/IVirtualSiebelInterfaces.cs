using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.SiebelOpenUI.Interfaces
{
    /// <summary>Raised before a cell of a Siebel list is clicked, focused, left or shows its popup; true cancels it.</summary>
    public delegate bool SiebelListCellCancelEventHandler(int row, int column);

    /// <summary>Raised before the active row of a Siebel list changes; true cancels it.</summary>
    public delegate bool SiebelListRowCancelEventHandler(int row);

    /// <summary>Raised before a Siebel list is sorted by a column; true cancels it.</summary>
    public delegate bool SiebelListColumnSortCancelEventHandler(int column, bool ascending);

    /// <summary>Raised before a Siebel navigation element navigates; true cancels it.</summary>
    public delegate bool SiebelNavEventHandler(string data, string caption);

    /// <summary>Raised when a Siebel view was loaded.</summary>
    public delegate bool VirtualViewLoadedEventDelegate(string viewName);

    /// <summary>
    /// A Siebel control (field) as its translator in the Siebel client serves it over IPC: its name, type, value and
    /// format, its state, its popup, and the events it raises before a change (returning true cancels it).
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualSiebelControl
    {
        string GetAppletName(ref ObjectUri o);
        string GetControlName(ref ObjectUri o);
        string GetControlType(ref ObjectUri o);
        string GetValue(ref ObjectUri o);
        void SetValue(ref ObjectUri o, string value);
        string GetFormat(ref ObjectUri o);
        void SetFormat(ref ObjectUri o, string value);
        bool GetDirty(ref ObjectUri o);
        void SetDirty(ref ObjectUri o, bool value);
        bool GetFocused(ref ObjectUri o);
        bool GetReadOnly(ref ObjectUri o);
        int GetMaxLength(ref ObjectUri o);
        void Focus(ref ObjectUri o);
        void ShowPopup(ref ObjectUri o);
        void HidePopup(ref ObjectUri o);
        void SiebelScrollIntoView(ref ObjectUri o, bool alignWithTop);
        [IpcAsync]
        event VirtualEventDelegate ControlFocusing;
        [IpcAsync]
        event VirtualEventDelegate ControlLosingFocus;
        [IpcAsync]
        event VirtualEventDelegate ControlPopupDisplaying;
        [IpcAsync]
        event VirtualEventDelegate ControlListBoxSelect;
    }

    /// <summary>
    /// A Siebel list applet as its translator serves it over IPC: rows, columns, headings and cells, selection,
    /// scrolling, and the events it raises before a change (returning true cancels it).
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualSiebelList
    {
        string GetAppletName(ref ObjectUri o);
        int GetRows(ref ObjectUri o);
        int GetDisplayRows(ref ObjectUri o);
        int GetColumns(ref ObjectUri o);
        string GetHeading(ref ObjectUri o, int column);
        string[] GetHeadings(ref ObjectUri o);
        int GetColumnFromHeading(ref ObjectUri o, string heading);
        int GetActiveRow(ref ObjectUri o);
        void SetActiveRow(ref ObjectUri o, int row);
        void SetActiveCell(ref ObjectUri o, int row, int column);
        int[] GetSelectedRows(ref ObjectUri o);
        void SetSelectedRows(ref ObjectUri o, int[] rows);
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

    /// <summary>A Siebel navigation element (view tabs or the navigation bar) as its translator serves it over IPC.</summary>
    [ComVisible(true)]
    public interface IVirtualSiebelNavElement
    {
        string GetNavStyle(ref ObjectUri o);
        void Navigate(ref ObjectUri o, string data);
        [IpcAsync]
        event SiebelNavEventHandler Navigating;
    }

    /// <summary>The current Siebel Open UI view as its translator serves it over IPC; ViewLoaded when a view was loaded.</summary>
    [ComVisible(true)]
    public interface IVirtualSiebelView
    {
        string GetSiebelName(ref ObjectUri o);
        string GetViewTitle(ref ObjectUri o);
        string GetUniqueViewIdentifier(ref ObjectUri o);
        [IpcAsync]
        event VirtualViewLoadedEventDelegate ViewLoaded;
    }
}
