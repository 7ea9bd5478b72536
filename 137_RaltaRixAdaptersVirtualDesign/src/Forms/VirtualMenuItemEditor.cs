/*
 * Shows the items of a virtual menu bar as a checkable tree in a tool window, so items can be
 * captured or deleted. The constructor gets the designer container from the menu bar's site and
 * then builds the tree recursively. Each node keeps the item's designer in its Tag and is checked
 * when the item is attached. Checking a node creates the item's control, and unchecking asks its
 * control designer to destroy the control. Refresh rebuilds the tree from the current items.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Virtual.Design;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Utils;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Virtual.Design.Forms
{
	public class VirtualMenuItemEditor : System.Windows.Forms.Form
	{
		/// <summary>
		/// Chains to the parameterless constructor first because BuildMenuItemTree needs
		/// tvwMenuItems to exist. The menu bar must be sited, and its site must supply an
		/// ITargetDesignerContainer.
		/// </summary>
		public VirtualMenuItemEditor(RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuBar nativeMenuBar)
			: this()
		{
			mTargetDesignerContainer = nativeMenuBar.Site.GetService(typeof(RaltaRix.Adapters.Design.ITargetDesignerContainer)) as RaltaRix.Adapters.Design.ITargetDesignerContainer;
			if (mTargetDesignerContainer == null)
			{
				throw new BaseApplicationException("Could not retrieve ITargetDesignerContainer.");
			}

			mNativeMenuBar = nativeMenuBar;

			BuildMenuItemTree();
		}

		#region Properties - Public

		public RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuBar NativeMenuBar
		{
			get { return mNativeMenuBar; }
		}

		#endregion

		#region Methods - Public

		public VirtualMenuItemEditor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose (disposing);
		}

		#endregion

		#region Class Data

        private System.Windows.Forms.Label lblInstructions;
        private System.Windows.Forms.TreeView tvwMenuItems;
        readonly private RaltaRix.Adapters.Design.ITargetDesignerContainer mTargetDesignerContainer;
        readonly private RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuBar mNativeMenuBar;
        readonly private System.ComponentModel.Container components;

        #endregion

		#region Methods - Private

		private void BuildMenuItemTree()
		{
			tvwMenuItems.Nodes.Clear();

			tvwMenuItems.BeginUpdate();

			// A menu bar with no items raises an exception instead of showing an empty tree; the
			// nodes are already cleared by then.
			if(NativeMenuBar.Items.Length == 0)
			{
				throw new BaseApplicationException("No menu items found.");
			}

			foreach (RaltaRix.Adapters.Virtual.VirtualTargets.IVirtualMenuItemTarget imenuitem in NativeMenuBar.Items)
			{
                // Every top-level item must be a VirtualMenuItem, or the cast throws.
                RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuItem menuItem = (RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuItem)imenuitem;
				AddMenuItemNode(tvwMenuItems.Nodes, menuItem);
			}

			tvwMenuItems.ExpandAll();

			tvwMenuItems.EndUpdate();
		}

		private void AddMenuItemNode(TreeNodeCollection nodes, RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuItem item)
		{
			// One item without a designer aborts the whole build, not just that node.
			ITargetDesigner itemDesigner = mTargetDesignerContainer.GetDesigner(item);

			if(itemDesigner == null)
			{
				throw new BaseApplicationException("Unable to retrieve designer for menu item.");
			}
            // Tries to attach before the node is made, so an item whose matching control is found
            // shows as checked.
            if (!item.IsAttached)
            {
                RaltaRix.Adapters.IControl control = item.FindMatchingControl();
                if (control != null)
                {
                    ((RaltaRix.Adapters.ITarget)itemDesigner.Component).Attach(control);
                }
            }
			TreeNode addedNode = new TreeNode(item.Text);
			addedNode.Tag = itemDesigner;
            addedNode.Checked = item.IsAttached;
			nodes.Add(addedNode);

			// any submenu items
			foreach (IVirtualMenuItemTarget subitem in item.Items)
			{
                RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuItem subMenuItem = (RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuItem)subitem;
				AddMenuItemNode(addedNode.Nodes, subMenuItem);
			}
		}

		#endregion

		private void InitializeComponent()
		{
            this.tvwMenuItems = new System.Windows.Forms.TreeView();
            this.lblInstructions = new System.Windows.Forms.Label();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tvwMenuItems
            // 
            this.tvwMenuItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tvwMenuItems.CheckBoxes = true;
            this.tvwMenuItems.Location = new System.Drawing.Point(4, 36);
            this.tvwMenuItems.Name = "tvwMenuItems";
            this.tvwMenuItems.Size = new System.Drawing.Size(253, 344);
            this.tvwMenuItems.TabIndex = 0;
            this.tvwMenuItems.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvwMenuItems_AfterCheck);
            // 
            // lblInstructions
            // 
            this.lblInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblInstructions.Location = new System.Drawing.Point(4, 4);
            this.lblInstructions.Name = "lblInstructions";
            this.lblInstructions.Size = new System.Drawing.Size(195, 32);
            this.lblInstructions.TabIndex = 1;
            this.lblInstructions.Text = "Check menu items to capture. Uncheck existing menu items to delete.";
            this.lblInstructions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRefresh.Location = new System.Drawing.Point(205, 4);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(52, 31);
            this.btnRefresh.TabIndex = 3;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // VirtualMenuItemEditor
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(263, 386);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.lblInstructions);
            this.Controls.Add(this.tvwMenuItems);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "NativeMenuItemEditor";
            this.Text = " Add Menu Items";
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button btnRefresh;
        /// <summary>
        /// Set while AfterCheck runs, because the handler changes Checked itself and would
        /// otherwise handle its own changes.
        /// </summary>
        private bool mInAfterClick = false;

        private void tvwMenuItems_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Nested AfterCheck events raised by this handler are ignored, so ancestors it checks
            // don't get InvokeCreateControl called for them.
            if (!mInAfterClick)
            {
                mInAfterClick = true;

                try
                {
                    VirtualMenuItemDesigner designer = (VirtualMenuItemDesigner)e.Node.Tag;

                    if (e.Node.Checked) // checked item means to capture
                    {
                        designer.InvokeCreateControl();

                        // Walks up to the first ancestor that is already checked. For a grandchild
                        // whose parent and root are unchecked, the parent is checked first and
                        // then the root.
                        System.Windows.Forms.TreeNode tnCurrent = e.Node.Parent;

                        while (tnCurrent != null && tnCurrent.Checked == false)
                        {
                            tnCurrent.Checked = true;

                            tnCurrent = tnCurrent.Parent;
                        }
                    }
                    else // unchecked item means the user wants to delete menu item
                    {
                        System.ComponentModel.Design.IDesignerHost host =
                            (System.ComponentModel.Design.IDesignerHost)designer.Component.Site.GetService(typeof(System.ComponentModel.Design.IDesignerHost));

                        // Looks up the designer of the control attached to this item through the
                        // host, not through the target designer container.
                        RaltaRix.Adapters.Design.ControlDesigner controlDesigner = (RaltaRix.Adapters.Design.ControlDesigner)host.GetDesigner(((RaltaRix.Adapters.ITarget)designer.Component).Control);

                        if (!controlDesigner.InvokeDestroyControl())
                        {
                            // If destruction is refused, the node is re-checked so it still
                            // matches the item's state.
                            e.Node.Checked = true;
                        }

                    }
                }
                finally
                {
                    // Cleared in finally so an exception doesn't leave later checks ignored.
                    mInAfterClick = false;
                }
            }
        }

        private void btnRefresh_Click(object sender, System.EventArgs e)
        {
            // Rebuilding also tries again to attach items that are still unattached.
            BuildMenuItemTree();
        }
	}
}
