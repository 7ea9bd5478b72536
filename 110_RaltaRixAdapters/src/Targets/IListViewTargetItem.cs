/*
 * One list view item that knows its list view, its index, its text and its sub-items. It can be
 * selected or deselected, clicked, scrolled into view or given a context menu, and its sub-item
 * clicks take the sub-item's index.
 */
using System;

namespace RaltaRix.Adapters.Targets
{
    public interface IListViewTargetItem
    {
        bool IsSelected { get; }
        int Index { get; }
        IListViewTarget ListView { get; }
        string Text { get; }
        string[] SubItems { get; }
        bool Selected { get; }        
        
        void Deselect();
        void EnsureVisible();
        void PerformClick();
        void PerformDoubleClick();
        void PerformSubItemClick(int index);
        void PerformSubItemDoubleClick(int index);
        void Select();
        void ShowContextMenu();
        void PerformRightClick();
    }
}
