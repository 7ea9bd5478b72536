using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

using RaltaRix.Adapters.Design;
using ContextMenu = RaltaRix.Adapters.Windows.Targets.ContextMenu;
using MenuItem = RaltaRix.Adapters.Windows.Targets.MenuItem;

namespace RaltaRix.Adapters.Windows.Design.Forms;

/// <summary>
/// Captures the items of a window's context menu: once the user opens the menu in the application, its items are
/// listed; checking one creates its control.
/// </summary>
public class ContextMenuItemEditor : System.Windows.Forms.Form
{
    private readonly IWindow mWindow;
    private readonly ITargetDesignerContainer mTargetDesignerContainer;
    private System.Windows.Forms.Label lblInstructions;
    private System.Windows.Forms.TreeView tvwMenuItems;
    private bool mInAfterCheck;

    public ContextMenuItemEditor(IWindow window)
    {
        mWindow = window ?? throw new ArgumentNullException(nameof(window));
        mTargetDesignerContainer = ((IComponent)window).Site?.GetService(typeof(ITargetDesignerContainer)) as ITargetDesignerContainer;
        if (mTargetDesignerContainer == null)
            throw new ServiceNotAvailableException("Could not retrieve ITargetDesignerContainer.");

        InitializeComponent();
        mWindow.WindowsContextMenuOpened += OnContextMenuOpened;
    }

    /// <summary>
    /// Shows the editor for the window, owned by the given window, until the user closes it.
    /// </summary>
    public static void InitializeForm(IWindow window, IWin32Window owner)
    {
        ContextMenuItemEditor editor = new ContextMenuItemEditor(window);
        editor.Show(owner);
    }

    private void OnContextMenuOpened(object sender, WindowsContextMenuEventArgs args)
    {
        if (InvokeRequired)
        {
            BeginInvoke(new WindowsContextMenuEventHandler(OnContextMenuOpened), sender, args);
            return;
        }

        ContextMenu menu = new ContextMenu(mWindow, args.MenuHandle, 0);
        tvwMenuItems.BeginUpdate();
        try
        {
            tvwMenuItems.Nodes.Clear();
            foreach (MenuItem item in menu.Items)
                AddMenuItemNode(tvwMenuItems.Nodes, item);

            tvwMenuItems.ExpandAll();
        }
        finally
        {
            tvwMenuItems.EndUpdate();
        }
    }

    private void AddMenuItemNode(TreeNodeCollection nodes, MenuItem item)
    {
        ITargetDesigner td = mTargetDesignerContainer.GetDesigner((ITarget)item);
        if (td == null)
            throw new ApplicationException("Unable to retrieve designer for menu item.");

        if (!item.IsAttached)
        {
            IControl control = item.FindMatchingControl();
            if (control != null)
                item.Attach(control);
        }

        TreeNode node = new TreeNode(item.Text) { Tag = td, Checked = item.IsAttached };
        nodes.Add(node);
        foreach (RaltaRix.Adapters.Targets.IMenuItemTarget child in item.Items)
            AddMenuItemNode(node.Nodes, (MenuItem)child);
    }

    private void OnAfterCheck(object sender, TreeViewEventArgs e)
    {
        if (mInAfterCheck)
            return;

        mInAfterCheck = true;
        try
        {
            MenuItemDesigner designer = (MenuItemDesigner)e.Node.Tag;
            ITarget item = (ITarget)((IDesigner)designer).Component;
            if (e.Node.Checked)
            {
                // A captured item keeps its control; only new ones are created.
                if (!item.IsAttached && designer.InvokeCreateControl() == null)
                    e.Node.Checked = false;
            }
            else if (item.IsAttached)
            {
                // Removing is done on the control itself; the item stays captured.
                e.Node.Checked = true;
            }
        }
        finally
        {
            mInAfterCheck = false;
        }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        mWindow.WindowsContextMenuOpened -= OnContextMenuOpened;
        base.OnFormClosing(e);
    }

    private void InitializeComponent()
    {
        this.lblInstructions = new System.Windows.Forms.Label();
        this.tvwMenuItems = new System.Windows.Forms.TreeView();
        this.SuspendLayout();
        //
        // lblInstructions
        //
        this.lblInstructions.Dock = DockStyle.Top;
        this.lblInstructions.Height = 45;
        this.lblInstructions.Text = "Open the context menu in the application, then check the menu items to capture.";
        this.lblInstructions.TextAlign = ContentAlignment.MiddleLeft;
        //
        // tvwMenuItems
        //
        this.tvwMenuItems.CheckBoxes = true;
        this.tvwMenuItems.Dock = DockStyle.Fill;
        this.tvwMenuItems.AfterCheck += new TreeViewEventHandler(this.OnAfterCheck);
        //
        // ContextMenuItemEditor
        //
        this.ClientSize = new Size(338, 386);
        this.Controls.Add(this.tvwMenuItems);
        this.Controls.Add(this.lblInstructions);
        this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
        this.Name = "ContextMenuItemEditor";
        this.Text = " Add Context Menu Items";
        this.ResumeLayout(false);
    }
}
