/*
 * List view contract addressed by integer item index, with a view mode, columns, sub-item text,
 * selection, item actions and IpcAsync events.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("AFE3843B-DEBC-413e-AF1A-8A770BE7C32F")]
    public interface IVirtualListView : IVirtualControl
    {
        bool IsMultiSelect(ref ObjectUri o);
        ListViewView GetView(ref ObjectUri o);
        void SetView(ref ObjectUri o, ListViewView view);
        int GetItemCount(ref ObjectUri o);
        string[] GetColumns(ref ObjectUri o);
        bool ActivateSelectedItems(ref ObjectUri o);
        string GetItemText(ref ObjectUri o, int index);
        /// <summary>
        /// Returns an array of strings for one item, while GetItemText returns a single string.
        /// </summary>
        string[] GetSubItemText(ref ObjectUri o, int index);
        bool IsItemSelected(ref ObjectUri o, int index);
        void EnsureVisible(ref ObjectUri o, int index);

        void ClickItem(ref ObjectUri o, int index);
        /// <summary>
        /// Takes a column index after the item index; the other item actions take only the item
        /// index.
        /// </summary>
        void ClickSubItem(ref ObjectUri o, int index, int columnIndex);
        void DoubleClickItem(ref ObjectUri o, int index);
        void RightClickItem(ref ObjectUri o, int index);
        void ShowItemContextMenu(ref ObjectUri o, int index);
        /// <summary>
        /// Takes a bool for one index, the same flag that IsItemSelected reads.
        /// </summary>
        void SetSelected(ref ObjectUri o, int index, bool value);

        [IpcAsync]
        event VirtualListViewEventDelegate ItemClicked;
        [IpcAsync]
        event VirtualListViewEventDelegate ItemDoubleClicked;
        [IpcAsync]
        event VirtualListViewEventDelegate ItemSelected;
        [IpcAsync]
        event VirtualEventDelegate ItemsActivated;
        [IpcAsync]
        event VirtualEventDelegate ListContentsChanged;
    }
}
