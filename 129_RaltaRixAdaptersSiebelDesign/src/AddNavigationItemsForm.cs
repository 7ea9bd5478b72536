using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Siebel;
using RaltaRix.Adapters.Siebel.SiebelOpenUI;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Windows;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Adapters.Siebel.Design
{
	/// <summary>
	/// Tool window that records navigation items for one SiebelNavControl. While Cancel Navigation
	/// is checked, each navigation on the page is cancelled and turned into a SiebelNavItem child
	/// of the control. The child is added through the designer host inside a designer transaction.
	/// </summary>
	public class AddNavigationItemsForm : System.Windows.Forms.Form
	{
        public AddNavigationItemsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // With Sorted set, nodes are inserted in label order.
            tvwItems.Sorted = true;
        }

        /// <summary>
        /// Only one window exists at a time. A call while it is open is ignored, even for a
        /// different control. OnClosed clears the field so that the next call creates a new window.
        /// </summary>
        public static void InitializeForm(SiebelNavControl navControl)
        {
            // Make sure there is only one instance in existence.
            if (mSingleton == null)
            {
                mSingleton = new AddNavigationItemsForm();
                AddNavigationItemsForm form = mSingleton;
                try
                {
                    form.Initialize(navControl);
                }
                catch
                {
                    form.tvwItems.EndUpdate();
                    if (form.mNavCancelWaitHandle != null)
                    {
                        form.mNavCancelWaitHandle.Reset();
                    }
                    if (form.mControl != null)
                    {
                        form.mControl.Destroyed -= form.OnControlDestroyedOrDisposed;
                        form.mControl.Disposed -= form.OnControlDestroyedOrDisposed;
                        if (form.mControl.SiebelNavElement != null)
                        {
                            form.mControl.SiebelNavElement.Navigating -= form.OnNavigating;
                        }
                    }
                    mSingleton = null;
                    form.Dispose();
                    throw;
                }
                mSingleton.Show();
            }
        }

        /// <summary>
        /// Can be called again to switch to another control. The previous control's tree, lookup
        /// and wait handle are cleared first.
        /// </summary>
        public void Initialize(SiebelNavControl navControl)
        {
            tvwItems.BeginUpdate();

            // Clear previous definition.
            if (mControl != null)
            {
                mNavItemHash.Clear();
                tvwItems.Nodes.Clear();

                // Unhook from the previous control.
                mControl.Destroyed -= OnControlDestroyedOrDisposed;
                mControl.Disposed -= OnControlDestroyedOrDisposed;
                mControl = null;

                // Reset canel navigation
                chkCancelNavigation.Checked = true;
                if (mNavCancelWaitHandle != null)
                {
                    mNavCancelWaitHandle.Reset();
                    mNavCancelWaitHandle = null;
                }
            }

            mControl = navControl;

            // Make sure control is initialized.
            if (mControl.SiebelNavElement == null)
            {
                throw new ArgumentException("Navigation control is not attached to a target.");
            }

            // Define event handle so that navigation can be cancelled at runtime.
            SiebelOpenUINavTarget target = mControl.Target as SiebelOpenUINavTarget;
            if (target != null)
            {
                // The event name carries the target process id, so each process gets its own named
                // event. For example, pid 4312 gives "GLOBAL/CANCEL_NAVIGATION_4312".
                string eventName = string.Format(CANCEL_NAVIGATION_EVENT_NAME, target.Process.Pid);
                // Created as manual-reset and signalled, which matches the checked default. Set is
                // still needed because opening an event that already exists under this name does
                // not change its state.
                mNavCancelWaitHandle = new EventWaitHandle(true, EventResetMode.ManualReset, eventName);
                mNavCancelWaitHandle.Set();
            }

            // Obtain services that we will need at runtime.
            mDesignerHost = mControl.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (mDesignerHost == null)
            {
                throw new ServiceNotAvailableException(typeof(IDesignerHost));
            }

            mNamingService = mControl.Site.GetService(typeof(INamingService)) as INamingService;
            if (mNamingService == null)
            {
                throw new ServiceNotAvailableException(typeof(INamingService));
            }

            mComponentChangeService = mControl.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
            if (mComponentChangeService == null)
            {
                throw new ServiceNotAvailableException(typeof(IComponentChangeService));
            }

            // Hook up for navigating events.
            mControl.SiebelNavElement.Navigating += OnNavigating;
            // Destroyed and Disposed both close the window, so it never outlives its control.
            mControl.Destroyed += OnControlDestroyedOrDisposed;
            mControl.Disposed += OnControlDestroyedOrDisposed;

            // Intialize the dictionary used to track all navigation item watches.
            mNavItemHash = new Dictionary<string, TreeNode>();

            // Existing items are loaded under the list's SyncRoot lock. Dictionary.Add throws
            // ArgumentException if two items share the same Data, the key used to detect
            // duplicates.
            lock (mControl.Controls.SyncRoot)
            {
                // Populate the treeview with all the existing navigation items.
                foreach (RaltaRix.Adapters.IControl control in mControl.Controls)
                {
                    if (control is SiebelNavItem)
                    {
                        SiebelNavItem navItem = (SiebelNavItem)control;
                        TreeNode node = new TreeNode(navItem.Name);
                        node.Tag = navItem;
                        tvwItems.Nodes.Add(node);

                        // Keep track of existing nav items.
                        mNavItemHash.Add(navItem.Data, node);
                    }
                }
            }

            tvwItems.EndUpdate();
        }


        /// <summary>
        /// Cancellation must be set before this handler returns. Item creation is therefore queued
        /// to the form's thread with BeginInvoke, which does not wait. When the box is unchecked,
        /// navigation proceeds and nothing is recorded.
        /// </summary>
        private void OnNavigating(object sender, SiebelNavEventArgs args)
        {
            if (chkCancelNavigation.Checked == true)
            {
                // Cancel navigation.
                args.Cancel = true;

                // We need to return ASAP in order to keep the navigation from proceeding.
                // Perform the rest of the processing on the main thread.
                BeginInvoke(new SiebelNavEventHandler(OnNodeAdded), new object[] { sender, args });
            }
        }

        private void OnControlDestroyedOrDisposed(object sender, System.EventArgs args)
        {
            // Close the form if the control is being destroyed or disposed.
            Close();
        }

        /// <summary>
        /// After closing, the event is non-signalled, the same state as an unchecked box. The
        /// handlers are then unhooked and the singleton is cleared.
        /// </summary>
        [Obsolete]
        protected override void OnClosed(EventArgs e)
        {
            // Cancel navigation event wait handle if one exists
            if (mNavCancelWaitHandle != null)
            {
                mNavCancelWaitHandle.Reset();
            }

            // Unhook from all events.
            if (mControl != null)
            {
                mControl.Destroyed -= OnControlDestroyedOrDisposed;
                mControl.Disposed -= OnControlDestroyedOrDisposed;

                if (mControl.SiebelNavElement != null)
                {
                    mControl.SiebelNavElement.Navigating -= OnNavigating;
                }
            }

            // Remove singleton so that it can reinstantiate itself.
            mSingleton = null;

            base.OnClosed(e);
        }

        /// <summary>
        /// Items are keyed by the navigation Data. A repeat selects the existing node and adds
        /// nothing.
        /// </summary>
        private void OnNodeAdded(object sender, SiebelNavEventArgs args)
        {
            // First check to see if the node already exists.
            string navItemName = args.Data;
            TreeNode node;
            if (mNavItemHash.ContainsKey(navItemName))
            {
                // Highlight the node.
                node = mNavItemHash[navItemName];
                tvwItems.SelectedNode = node;
                node.EnsureVisible();

                // Present a message saying that the nav item already exists.
                MessageBox.Show(this, "Navigation item already exists.", "Error");
                return;
            }


            // Instantiate the SiebelNavItem control in the Design Surface.
            string typeName;
            SiebelNavItem navItem = GetSiebelNavItem(args, out typeName);

            // Assign Target to SiebelNavItem.
            SiebelOpenUINavTarget target = mControl.Target as SiebelOpenUINavTarget;
            if (target != null)
            {
                navItem.Attach(target);   
            }

            // Create component addition transaction.
            DesignerTransaction transaction = mDesignerHost.CreateTransaction(string.Format("Create {0}", typeName));

            // Update the match unit of the navItem.
            navItem.Data = navItemName;
            // The lookup key and the match text hold the same navigation data.
            navItem.MatchData.Text = navItemName;

            // Raise Changing event for Controls that we are going to add.
            PropertyDescriptor property = TypeDescriptor.GetProperties(mControl)["Controls"];
            // OnComponentChanging and OnComponentChanged bracket the Controls change so the
            // designer records it for serialization and undo.
            mComponentChangeService.OnComponentChanging(mControl, property);

            // Add the nav item to the control.
            mControl.Controls.Add(navItem);

            // Raise Changed event for Controls that we are going to add.
            mComponentChangeService.OnComponentChanged(mControl, property, null, null);

            // Comit addition transaction.
            transaction.Commit();


            // Add an entry to the tree view. It will already be in sort order.
            tvwItems.BeginUpdate();
            node = new TreeNode(navItem.Name);
            node.Tag = navItem;
            tvwItems.Nodes.Add(node);
            tvwItems.Sort();

            // Make sure the new node is highlighted and visible.
            tvwItems.SelectedNode = node;
            node.EnsureVisible();
            // Stored under the same key that is checked at the top, so this navigation is reported
            // as a duplicate next time.
            mNavItemHash.Add(navItem.Data, node);
            tvwItems.EndUpdate();

            // Set focus to the designer so that the user can edit the name.
            WindowHelper.SetForegroundWindow(Handle);

            // Start editing the node.
            node.BeginEdit();
        }

        /// <summary>
        /// The name comes from the caption with invalid characters stripped. If naming or creation
        /// throws ArgumentException, the default name for the type is used instead. An empty
        /// caption goes straight to the default. The name is always assigned on return.
        /// </summary>
        private SiebelNavItem GetSiebelNavItem(SiebelNavEventArgs args, out string name)
        {
            SiebelNavItem navItem;

            if (!string.IsNullOrEmpty(args.Caption))
            {
                // Create the name of the control based on the MenuItem caption.
                // Try with the menuitem caption.
                try
                {
                    string cName = mNamingService.StripInvalidChars(args.Caption);
                    name = mNamingService.CreateName(mControl.Site.Container, cName, typeof(SiebelNavItem));

                    navItem = (SiebelNavItem)mDesignerHost.CreateComponent(typeof(SiebelNavItem), name);
                }
                catch (ArgumentException)
                {
                    // Just create the name without stripping the caption.
                    name = ((INameCreationService)mNamingService).CreateName(mControl.Site.Container, typeof(SiebelNavItem));

                    navItem = (SiebelNavItem)mDesignerHost.CreateComponent(typeof(SiebelNavItem), name);
                }
            }
            else
            {
                // Just create the name without stripping the caption.
                name = ((INameCreationService)mNamingService).CreateName(mControl.Site.Container, typeof(SiebelNavItem));

                navItem = (SiebelNavItem)mDesignerHost.CreateComponent(typeof(SiebelNavItem), name);
            }

            return navItem;
        }

        /// <summary>
        /// e.Label is null when the edit is cancelled, in which case nothing changes. Assigning an
        /// invalid name throws, and a message is shown instead.
        /// </summary>
        private void tvwItems_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Set NavItem name to new label.
            if (e.Node != null && e.Node.Tag is SiebelNavItem)
            {
                SiebelNavItem navItem = (SiebelNavItem)e.Node.Tag;

                if (e.Label != null && e.Label != navItem.Name)
                {
                    try
                    {
                        navItem.Name = e.Label;
                        // The node takes the new text only after this handler returns, so the
                        // re-sort is queued with BeginInvoke to see the new text.
                        BeginInvoke(new MethodInvoker(OnNodeUpdated));
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(this, string.Format("Name {0} is not valid.", e.Label), "Error");
                    }
                }
            }
        }

        private void OnNodeUpdated()
        {
            // Resort the nodes since label edit might have changed the order.
            tvwItems.BeginUpdate();
            tvwItems.Sort();
            tvwItems.EndUpdate();
        }

        private void OnControlParentChanged(RaltaRix.Adapters.IControl control)
        {
            // Notify that the control's parent has changed.
            mComponentChangeService.OnComponentChanged(control, TypeDescriptor.GetProperties(control)["Parent"], null, control.Parent);
        }

        /// <summary>
        /// The event's signalled state follows the box: checked means signalled. The change is
        /// ignored when there is no handle, as with non-OpenUI targets.
        /// </summary>
        private void chkCancelNavigation_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            if (chk != null && mNavCancelWaitHandle != null)
            {
                if (chk.Checked)
                {
                    // Set the cancel nav event.
                    mNavCancelWaitHandle.Set();
                }
                else
                {
                    // Reset the cancel nav event.
                    mNavCancelWaitHandle.Reset();
                }
            }
        }

        #region Form Implementation

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddNavigationItemsForm));
            this.tvwItems = new System.Windows.Forms.TreeView();
            this.lblInstructions = new System.Windows.Forms.Label();
            this.chkCancelNavigation = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // tvwItems
            // 
            this.tvwItems.LabelEdit = true;
            this.tvwItems.Location = new System.Drawing.Point(12, 122);
            this.tvwItems.Name = "tvwItems";
            this.tvwItems.ShowLines = false;
            this.tvwItems.ShowPlusMinus = false;
            this.tvwItems.ShowRootLines = false;
            this.tvwItems.Size = new System.Drawing.Size(263, 355);
            this.tvwItems.TabIndex = 0;
            this.tvwItems.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvwItems_AfterLabelEdit);
            // 
            // lblInstructions
            // 
            this.lblInstructions.Location = new System.Drawing.Point(9, 9);
            this.lblInstructions.Name = "lblInstructions";
            this.lblInstructions.Size = new System.Drawing.Size(266, 87);
            this.lblInstructions.TabIndex = 1;
            this.lblInstructions.Text = resources.GetString("lblInstructions.Text");
            // 
            // chkCancelNavigation
            // 
            this.chkCancelNavigation.AutoSize = true;
            this.chkCancelNavigation.Checked = true;
            this.chkCancelNavigation.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkCancelNavigation.Location = new System.Drawing.Point(12, 99);
            this.chkCancelNavigation.Name = "chkCancelNavigation";
            this.chkCancelNavigation.Size = new System.Drawing.Size(113, 17);
            this.chkCancelNavigation.TabIndex = 2;
            this.chkCancelNavigation.Text = "Cancel Navigation";
            this.chkCancelNavigation.UseVisualStyleBackColor = true;
            this.chkCancelNavigation.CheckedChanged += new System.EventHandler(this.chkCancelNavigation_CheckedChanged);
            // 
            // AddNavigationItemsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(287, 489);
            this.Controls.Add(this.tvwItems);
            this.Controls.Add(this.chkCancelNavigation);
            this.Controls.Add(this.lblInstructions);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "AddNavigationItemsForm";
            this.Text = " Add Navigation Items";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
        #endregion

        #region Fields

        private static AddNavigationItemsForm mSingleton;
        private Dictionary<string, TreeNode> mNavItemHash;
        private SiebelNavControl mControl;
        private EventWaitHandle mNavCancelWaitHandle;
        
        private INamingService mNamingService;
        private IComponentChangeService mComponentChangeService;
        private IDesignerHost mDesignerHost;

        /// <summary>
        /// {0} is the target process id.
        /// </summary>
        private const string CANCEL_NAVIGATION_EVENT_NAME = @"GLOBAL/CANCEL_NAVIGATION_{0}";

        private System.Windows.Forms.TreeView tvwItems;
        private System.Windows.Forms.Label lblInstructions;
        private System.Windows.Forms.CheckBox chkCancelNavigation;
        private System.ComponentModel.IContainer components;
        #endregion

    }
}
