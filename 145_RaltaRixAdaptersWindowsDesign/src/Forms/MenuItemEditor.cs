/*
 * Lets a user pick which menu items of a designed form are captured, shown as a tree of check
 * boxes. Checking an item asks its designer to create a control, and unchecking asks the control's
 * designer to destroy it. The tree is built by walking the form's menu items recursively, tagging
 * each node with its target designer after trying to attach unattached items to a matching
 * control. The form's MenuReloaded event only marks the tree stale, so the next check prompts to
 * refresh or close instead of acting on old nodes.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

using RaltaRix.Adapters.Design;
using FormBase = RaltaRix.Adapters.Windows.Targets.FormBase;
using MenuItem = RaltaRix.Adapters.Windows.Targets.MenuItem;


namespace RaltaRix.Adapters.Windows.Design.Forms;

/// <summary>
/// Editor for choosing the menu items of a form to capture.
/// </summary>
public class MenuItemEditor : System.Windows.Forms.Form
{
    #region Private Data


    private System.Windows.Forms.Label lblInstructions;
    private System.Windows.Forms.TreeView tvwMenuItems;
    /// <summary>
    /// The form whose menu is edited; its event subscription is removed in OnFormClosing.
    /// </summary>
    private Windows.Targets.FormBase mForm;
    private ITargetDesignerContainer mTargetDesignerContainer;
    /// <summary>
    /// Guards AfterCheck against re-entry when a handler sets a node's Checked state itself.
    /// </summary>
    private bool mInAfterClick;
    private System.Windows.Forms.Button btnRefresh;
    /// <summary>
    /// Set by MenuReloaded and cleared by each rebuild; while true, the tree no longer matches the
    /// menu.
    /// </summary>
    bool mDirty;
    /// <summary>
    /// Suppresses AfterCheck while a stale check is being reverted and the user is being prompted.
    /// </summary>
    bool mIgnoreCheck;
    private System.ComponentModel.Container components;


    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="MenuItemEditor"/> class.
    /// </summary>
    public MenuItemEditor()
    {
        InitializeComponent();
     }


    /// <summary>
    /// Initializes a new instance of the <see cref="MenuItemEditor"/> class.
    /// </summary>
    /// <param name="form">The form.</param>
    public MenuItemEditor(FormBase form):this()
    {
        // The form must already be sited, or reading Site.GetService fails before the null check
        // below.
        this.mTargetDesignerContainer = form.Site.GetService(typeof(ITargetDesignerContainer))
                                            as ITargetDesignerContainer;
        if (this.mTargetDesignerContainer == null)
            throw new ServiceNotAvailableException("Could not retrieve ITargetDesignerContainer.");

        mForm = form;
        this.mForm.MenuReloaded+=new EventHandler(OnMenuReloaded);
	}

    #endregion

    #region Overrides

    /// <summary>
    /// Raises the <code>Load</code> event.
    /// </summary>
    /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad (e);

        // Passes true so the menu items are reloaded before the tree is first shown.
        this.BuildMenuItemTree(true);
    }


   #endregion

    #region Event Processors


    void OnMenuReloaded(object sender, EventArgs e)
    {
        // Only flags the change; nothing rebuilds until the user next toggles a node or clicks
        // Refresh.
        mDirty = true;
    }


   #endregion

    #region Private Implementation

    void BuildMenuItemTree(bool refreshMenuItems)
    {
        if (refreshMenuItems)
            mForm.RefreshMenuItems();

        if(this.mForm.MenuItems.Length == 0)
        {
            // With no menu items there is nothing to edit, so the result is Abort; if the form is
            // shown with ShowDialog, setting this ends the dialog.
            this.DialogResult = DialogResult.Abort;
            mDirty = false;
            return;
        }
        // Defers redrawing so clearing and refilling the tree paints once.
        this.tvwMenuItems.BeginUpdate();
        try
        {
            this.tvwMenuItems.Nodes.Clear();

            foreach (MenuItem item in mForm.MenuItems)
            {
                AddMenuItemNode(this.tvwMenuItems.Nodes, item);
            }

            this.tvwMenuItems.ExpandAll();
        }
        finally
        {
            // In finally, so a rebuild attempt always leaves the tree counted as current.
            this.mDirty = false;
            this.tvwMenuItems.EndUpdate();
        }
    }


    void AddMenuItemNode(TreeNodeCollection nodes, MenuItem item)
    {
        ITargetDesigner td = mTargetDesignerContainer.GetDesigner((ITarget)item);
        if (td == null)
            throw new ApplicationException("Unable to retrieve designer for menu item.");

        // Tries to bind an unattached item to a matching live control first, so the check box
        // below reflects any attach that succeeds.
        if(!item.IsAttached)
        {
            IControl control = item.FindMatchingControl();
            if(control != null)
            {
                ((ITarget)((IDesigner)td).Component).Attach(control);
            }
        }

        System.Windows.Forms.TreeNode node = new System.Windows.Forms.TreeNode(item.Text);
        node.Tag = td;
        // Setting Checked before the node joins the tree sets its initial state.
        node.Checked = item.IsAttached;
        nodes.Add(node);

        foreach (RaltaRix.Adapters.Targets.IMenuItemTarget child in item.Items)
        {
            // Each child is cast to the Windows MenuItem; the recursion builds one node level per
            // menu level.
            MenuItem menuItem = (MenuItem)child;
            AddMenuItemNode(node.Nodes, menuItem);
        }
    }


    #endregion

    #region Windows Form Designer generated code




    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.tvwMenuItems = new System.Windows.Forms.TreeView();
        this.lblInstructions = new System.Windows.Forms.Label();
        this.btnRefresh = new System.Windows.Forms.Button();
        this.SuspendLayout();
        //
        // tvwMenuItems
        //
        this.tvwMenuItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
        this.tvwMenuItems.CheckBoxes = true;
        this.tvwMenuItems.Location = new System.Drawing.Point(5, 65);
        this.tvwMenuItems.Name = "tvwMenuItems";
        this.tvwMenuItems.Size = new System.Drawing.Size(325, 314);
        this.tvwMenuItems.TabIndex = 0;
        this.tvwMenuItems.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvwMenuItems_AfterCheck);
        //
        // lblInstructions
        //
        this.lblInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
        this.lblInstructions.Location = new System.Drawing.Point(5, 5);
        this.lblInstructions.Name = "lblInstructions";
        this.lblInstructions.Size = new System.Drawing.Size(245, 57);
        this.lblInstructions.TabIndex = 1;
        this.lblInstructions.Text = "Check menu items to capture. Uncheck existing menu items to delete.";
        this.lblInstructions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        //
        // btnRefresh
        //
        this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.btnRefresh.Location = new System.Drawing.Point(256, 12);
        this.btnRefresh.Name = "btnRefresh";
        this.btnRefresh.Size = new System.Drawing.Size(74, 29);
        this.btnRefresh.TabIndex = 2;
        this.btnRefresh.Text = "Refresh";
        this.btnRefresh.UseVisualStyleBackColor = true;
        this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
        //
        // MenuItemEditor
        //
        this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
        this.ClientSize = new System.Drawing.Size(338, 386);
        this.Controls.Add(this.btnRefresh);
        this.Controls.Add(this.lblInstructions);
        this.Controls.Add(this.tvwMenuItems);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
        this.Name = "MenuItemEditor";
        this.Text = " Add Menu Items";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
        this.ResumeLayout(false);
    }


    #endregion


    void tvwMenuItems_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
    {
        if (mIgnoreCheck)
            return;

        if (mDirty)
        {
            mIgnoreCheck = true;
            // Undoes the user's click because the node may no longer match the menu; mIgnoreCheck
            // keeps this change from re-entering.
            e.Node.Checked = !e.Node.Checked;
            // OK rebuilds with false because MenuReloaded already means the form holds the new
            // items.
            if (MessageBox.Show(this,
                                "The application's menu has changed since the editor was opened.  " +
                                "Click OK to refresh the editor or Cancel to close it",
                                "Application Menu Changed", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                    BuildMenuItemTree(false);
            else
                this.Close();

            mIgnoreCheck = false;
            return;
        }

        if(!mInAfterClick)
        {
            mInAfterClick = true;
            try
            {
                // The Tag set in AddMenuItemNode must be a MenuItemDesigner, or this cast throws.
                MenuItemDesigner d = (MenuItemDesigner)e.Node.Tag;
                if (e.Node.Checked)
                {
                    d.InvokeCreateControl();
                }
                else
                {
                    IComponent component = ((ComponentDesigner)d).Component;
                    IDesignerHost host = (IDesignerHost)component.Site.GetService(typeof(IDesignerHost));
                    // Destroying goes through the designer of the target's attached control,
                    // looked up on the designer host, not through the menu item designer.
                    ControlDesigner cd = (ControlDesigner)host.GetDesigner((IComponent)((ITarget)component).Control);

                    // If the destroy is refused, the node is re-checked; mInAfterClick keeps that
                    // from starting another destroy.
                    if(!cd.InvokeDestroyControl())
                    {
                        // Revert back
                        e.Node.Checked = true;
                    }

                    // Reloads the menu so the tree shows the attachments left after the delete.
                    this.BuildMenuItemTree(true);
                }
            }
            finally
            {
                mInAfterClick = false;
            }
        }
    }


    private void btnRefresh_Click(object sender, System.EventArgs e)
    {
        this.BuildMenuItemTree(true);
    }


    void OnFormClosing(object sender, FormClosingEventArgs e)
    {
        // Removing a new delegate works because delegates compare equal by target and method.
        if (mForm != null)
            mForm.MenuReloaded -= new EventHandler(OnMenuReloaded);
    }

}
