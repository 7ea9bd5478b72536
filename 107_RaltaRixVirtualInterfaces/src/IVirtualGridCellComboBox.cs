/*
 * Per-cell combo box access on a grid: every member takes the cell's row and column after the
 * ObjectUri.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("7735bbe4-e392-49df-b2bc-cff395d0249c")]
    public interface IVirtualGridCellComboBox : IVirtualControl
    {
        int GetCount(ref ObjectUri o, int row, int column);
        string[] GetItems(ref ObjectUri o, int row, int column);
        int GetSelectedIndex(ref ObjectUri o, int row, int column);
        /// <summary>
        /// The new index is the fourth argument, after the row and the column.
        /// </summary>
        void SetSelectedIndex(ref ObjectUri o, int row, int column, int index);

        [IpcAsync]
        event VirtualEventDelegate SelectedIndexChanged;
    }
}
