/*
 * Represents one item of a native context menu and performs clicks by asking a broker in the
 * target process to close the menu and run the command. A click packs the item's index or id, a
 * command choice and the chain of menu handles from this item up to the top-level menu into shared
 * memory owned by the target process, then posts its handle to the window.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.Targets;
using Torrovio.Interop;
using Torrovio.Memory;

namespace RaltaRix.Adapters.Windows.Targets;

/// <summary>
///   Represents a context menu item.
/// </summary>
[Designer("RaltaRix.Adapters.Windows.Design.ContextMenuItemDesigner, RaltaRix.Adapters.Windows.Design",
    "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
public class ContextMenuItem : MenuItem, IContextMenuItemTarget
{
    private bool mReturnCmd;
    private bool mNoNotify;
    private ContextMenu mContextMenu;

    #region Methods

    public virtual void Initialize(IWindow window,
        ContextMenu menu,
        IntPtr hMenu,
        bool notifyByPos,
        int id,
        int index,
        string text,
        MenuItem parent,
        MenuItem[] subitems,
        bool returnCmd,
        bool noNotify)
    {
        // The context-menu fields are stored before the base Initialize call, so they are already
        // set during it.
        this.mReturnCmd = returnCmd;
        this.mNoNotify = noNotify;
        this.mContextMenu = menu;

        // The submenu handle is always passed as zero for context-menu items.
        this.Initialize(window,
            hMenu,
            IntPtr.Zero,
            notifyByPos,
            id,
            index,
            text,
            parent,
            subitems);
    }

    #endregion // Methods

    #region BaseMenuItem Intializers Overrides

    public override void PerformClick()
    {
        // Fixing ContextMenu issues: BUG-41377 and BUG-41393: (see #66620):
        HideContextMenuData hideMenuData = default(HideContextMenuData);
        // Items that notify by position are identified by their index, and all others by their
        // menu item id.
        hideMenuData.Index = (this.NotifyByPos == true) ? this.Index : this.MenuItemId;
        hideMenuData.MenuCommand = (this.NotifyByPos == true) ? 0x126 : 0x111;
        this.GetParentMenuInfo(ref hideMenuData);

        // Store the menu data in shared memory:
        SharedMemory itemMemory = new SharedMemory(hideMenuData, this.Window.Process.Pid);
        // Ownership passes to the receiving side, so the memory stays allocated after this method
        // returns.
        itemMemory.FreeAllOnDispose = false; // The backend must free this memory.

        // Post back the broker to click the menu on:
        this.Window.PostMessage(BrokersInterop.WM_OS_HIDECONTEXTMENU, itemMemory.Handle, IntPtr.Zero);
    }

    /// <summary>
    ///   Gets the parent menu item data.
    /// </summary>
    /// <param name="menuData"> Receives the array of menu handles, ending with the topmost parent menu, and their count. </param>
    public void GetParentMenuInfo(ref HideContextMenuData menuData)
    {
        int depth = 0;
        MenuItem menuItem;

        // Create the array of ctxmenu handle
        menuData.MenuHierarchy = new IpcHandle[20];

        // Store the first MenuHierarchy item (it's actually a menu itself, but we call it the "item"):
        menuData.MenuHierarchy[depth] = new IpcHandle(this.HMenu);

        // Store the first parent menu:
        for (menuItem = this.Parent as MenuItem; menuItem != null; menuItem = menuItem.Parent as MenuItem)
        {
            menuData.MenuHierarchy[++depth] = new IpcHandle(menuItem.HMenu);
        }
        // The count includes the item's own menu; for example, two parent levels leave depth at 2
        // and give MenuCount 3.
        menuData.MenuCount = depth + 1;
    }

    /// <summary>
    ///   Gets the parent context menu.
    /// </summary>
    public ContextMenu ContextMenu => this.mContextMenu;

    #endregion // BaseMenuItem Intializers Overrides
}
