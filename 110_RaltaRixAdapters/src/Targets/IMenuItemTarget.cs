/*
 * Menu item target forming a tree: each item has child items, a parent item, a parent control, a
 * path and an id, and it can be clicked, with events for clicks and for enabled and checked
 * changes.
 */
using System;


namespace RaltaRix.Adapters.Targets
{
    public interface IMenuItemTarget : ITarget, ITargetBase
    {
        event EventHandler Click;
        event EventHandler EnabledChanged;
        event EventHandler CheckedChanged;
        IMenuItemTarget[] Items { get; }
        bool Checked { get; }
        bool Enabled { get; set; }
        string Path { get; }
        int MenuItemId { get; }
        int Index { get; }
        IMenuItemTarget Parent { get; }
        IControlTarget ParentControl { get; }
        void PerformClick();
    }
}
