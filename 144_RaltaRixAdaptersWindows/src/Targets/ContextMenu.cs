/*
 * Wraps a native context menu handle for a window and turns the creation flags into two switches,
 * ReturnCmd and NoNotify. While the base menu is initialized, each item it creates is a
 * ContextMenuItem that receives this menu and both switches.
 */
using System;

namespace RaltaRix.Adapters.Windows.Targets;

public class ContextMenu : BaseMenu
{
    private bool mReturnCmd;
    private bool mNoNotify;

    #region Constructor(s)

    public ContextMenu(IWindow window,
        IntPtr hMenu,
        int flags)
        : base(window)
    {
        // Each switch is a single bit of flags, so other bits do not affect either one.
        this.mReturnCmd = (flags & 0x0100) == 0x0100;
        this.mNoNotify = (flags & 0x080) == 0x080;

        // The switches are set before Initialize runs, because item initialization reads them.
        this.Initialize(hMenu, false);
    }

    #endregion // Constructor(s)

    #region Properties

    public bool ReturnCmd => this.mReturnCmd;

    public bool NoNotify => this.mNoNotify;

    #endregion // Properties

    #region BaseMenu Overrides

    public override Type GetMenuItemType()
    {
        return typeof(ContextMenuItem);
    }

    public override void InitializeMenuItem(MenuItem item,
        IntPtr hMenu,
        IntPtr hSubMenu,
        bool notifyByPos,
        int id,
        int index,
        string text,
        MenuItem parent,
        MenuItem[] subitems)
    {
        // The cast relies on items being created from GetMenuItemType, which returns
        // ContextMenuItem.
        ContextMenuItem contextMenuItem = (ContextMenuItem)item;
        contextMenuItem.Initialize(this.Window,
            this,
            hMenu,
            notifyByPos,
            id,
            index,
            text,
            parent,
            subitems,
            this.mReturnCmd,
            this.mNoNotify);
    }

    #endregion // BaseMenu Overrides
}
