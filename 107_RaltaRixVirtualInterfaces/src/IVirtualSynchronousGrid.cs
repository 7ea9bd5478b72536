/*
 * Repeats IVirtualGrid's mutating members with the same arguments plus a trailing string
 * eventName, and declares no base interface. For example, SelectRow takes row, a bool value and
 * then eventName.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("8B09E021-CAAC-4D67-9A0A-9F6E8799FC20")]
    public interface IVirtualSynchronousGrid
    {
        void SetCellValue(ref ObjectUri o, int row, int column, string value, string eventName);
        void ClickCell(ref ObjectUri o, int row, int column, string eventName);
        void DoubleClickCell(ref ObjectUri o, int row, int column, string eventName);
        void SelectCell(ref ObjectUri o, int row, int column, string eventName);
        void SelectRow(ref ObjectUri o, int row, bool value, string eventName);
        void SelectColumn(ref ObjectUri o, int column, bool value, string eventName);
        void EnsureVisible(ref ObjectUri o, int row, int column, string eventName);
    }
}
