/*
 * Shows an adapter's control hierarchy as a tree and keeps it in step with the designer's services
 * in both directions. Initialize creates the root node for the adapter and takes the selection,
 * component-change and host services from the adapter's site. The child nodes and the change and
 * selection handlers are only set up once the host reports that loading is complete. mNodeHash
 * maps each component to its tree node and is the lookup every handler relies on. Picking a node
 * pushes the selection to the selection service, and mSelectingComponent stops a selection that
 * came from the service from being pushed back.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace RaltaRix.Adapters.Design
{
	/// <summary>
	/// The ControlTree control represents the control hierarchy in a <see cref="IAdapter"/> as a tree.
	/// </summary>
	[DesignerCategory("Code"), ToolboxItem(false)]
	public class ControlTree : UserControl
	{
		private IAdapter mAdapter;
		/// <summary>
		/// Overlay drawn into the bottom-left 7x7 pixels of a node's icon when its control is
		/// created; it is loaded in Initialize and disposed in Dispose.
		/// </summary>
		private Image mMatchImage;

		private ISelectionService mSelectionService;
		private IComponentChangeService mComponentChangeService;
		private IDesignerHost mDesignerHost;
		/// <summary>
		/// Maps component to TreeNode; CreateNode adds the entries, and the change, select and
		/// delete handlers look nodes up here.
		/// </summary>
		private Hashtable mNodeHash;
		private TreeNode nodAdapter;
		/// <summary>
		/// True only while SelectComponent sets the tree's selected node, so
		/// tvwControls_AfterSelect does not send that same selection back to the service.
		/// </summary>
		private bool mSelectingComponent;

		private System.Windows.Forms.ImageList imgControls;
		private System.Windows.Forms.TreeView tvwControls;
		private System.Windows.Forms.MenuItem mniDelete;
		private System.Windows.Forms.ContextMenu mnuControls;
		private System.ComponentModel.IContainer components;
		private delegate void ComponentMethodInvoker(IComponent component);
		private delegate void ControlMethodInvoker(IControl control);

		public ControlTree()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Must be called before the tree is used, and the adapter must be sited, because every
		/// service is taken from adapter.Site.
		/// </summary>
		public void Initialize(IAdapter adapter)
		{
			mAdapter = adapter;
			mNodeHash = new Hashtable();

			// mNodeHash has to exist before this call, because CreateNode registers the adapter's
			// node in it.
			nodAdapter = CreateNode(mAdapter);
			tvwControls.Nodes.Add(nodAdapter);

			// get service references
			mSelectionService = (ISelectionService)mAdapter.Site.GetService(typeof(ISelectionService));
			mComponentChangeService = (IComponentChangeService)mAdapter.Site.GetService(typeof(IComponentChangeService));
			mDesignerHost = (IDesignerHost)mAdapter.Site.GetService(typeof(IDesignerHost));
			
			// Child nodes are built in OnLoadComplete rather than here, so the tree reflects the
			// adapter's controls as they stand after the host has loaded.
			mDesignerHost.LoadComplete += new EventHandler(OnLoadComplete);
			
			// load match image from assembly
			System.IO.Stream stream = GetType().Assembly.GetManifestResourceStream("RaltaRix.Adapters.Design.Match.bmp");
			mMatchImage = new Bitmap(stream);
		}

		/// <summary>
		/// imgControls was created in the components container, so disposing components also
		/// releases the composite icons that SetNodeImage stored in it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				if (mMatchImage != null)
				{
					mMatchImage.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Private Methods

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.imgControls = new System.Windows.Forms.ImageList(this.components);
			this.tvwControls = new System.Windows.Forms.TreeView();
			this.mnuControls = new System.Windows.Forms.ContextMenu();
			this.mniDelete = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// imgControls
			// 
			this.imgControls.ImageSize = new System.Drawing.Size(16, 16);
			this.imgControls.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// tvwControls
			// 
			this.tvwControls.ContextMenu = this.mnuControls;
			this.tvwControls.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvwControls.HideSelection = false;
			this.tvwControls.ImageList = this.imgControls;
			this.tvwControls.Location = new System.Drawing.Point(0, 0);
			this.tvwControls.Name = "tvwControls";
			this.tvwControls.Size = new System.Drawing.Size(248, 480);
			this.tvwControls.TabIndex = 0;
			this.tvwControls.MouseDown += new System.Windows.Forms.MouseEventHandler(tvwControls_MouseDown);
			this.tvwControls.Click += new System.EventHandler(tvwControls_Click);
			this.tvwControls.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwControls_AfterSelect);
			// 
			// mnuControls
			// 
			this.mnuControls.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
							this.mniDelete});
			this.mnuControls.Popup += new System.EventHandler(mnuControls_Popup);
			// 
			// mniDelete
			// 
			this.mniDelete.Index = 0;
			this.mniDelete.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.mniDelete.Text = "&Delete";
			this.mniDelete.Click += new System.EventHandler(this.mniDelete_Click);
			// 
			// ControlTree
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.tvwControls);
			this.Name = "ControlTree";
			this.Size = new System.Drawing.Size(248, 480);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Builds the full tree first and subscribes afterwards, so the component events from
		/// loading never reach these handlers, where they could add a component to mNodeHash twice
		/// (Hashtable.Add throws on a duplicate key).
		/// </summary>
		private void OnLoadComplete(object sender, EventArgs e)
		{
			// create the tree
			tvwControls.SuspendLayout();
			CreateNodes(nodAdapter.Nodes, mAdapter.Controls);
			tvwControls.ExpandAll();
			tvwControls.ResumeLayout();
						
			// start listening to change events
			mSelectionService.SelectionChanged += new EventHandler(OnSelectionChanged);
			mComponentChangeService.ComponentAdded += new ComponentEventHandler(OnComponentAdded);
			mComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);
			mComponentChangeService.ComponentRemoved += new ComponentEventHandler(OnComponentRemoved);
			mComponentChangeService.ComponentRename += new ComponentRenameEventHandler(OnComponentRename);
		}

		/// <summary>
		/// If the primary selection is not a component, the cast gives null and SelectComponent
		/// ignores it.
		/// </summary>
		private void OnSelectionChanged(object sender, EventArgs e)
		{
			SelectComponent(mSelectionService.PrimarySelection as IComponent);
		}

		#region Component changing support methods

		private void OnComponentAdded(object sender, ComponentEventArgs e)
		{
			if (e.Component is IControl)
			{
				AddControl((IControl)e.Component);
			}
		}

		/// <summary>
		/// Only a change to the Parent member moves a node; other property changes leave the tree
		/// as it is.
		/// </summary>
		private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			if ((e.Member != null) && (e.Component is IControl))
			{
				if (e.Member.Name == "Parent")
				{
					SetControlParent((IControl)e.Component);
				}
			}
		}

		private void OnComponentRemoved(object sender, ComponentEventArgs e)
		{
			if (e.Component is IControl)
			{
				RemoveControl((IControl)e.Component);
			}
		}

		private void OnComponentRename(object sender, ComponentRenameEventArgs e)
		{
			RenameComponent(e.Component as IComponent);
		}

		/// <summary>
		/// Recursively destroys a component and whatever it owns. Each writable component property
		/// that is not marked to serialize as a reference is deleted first, and so is each
		/// component item in a Content list, which is also removed from that list. Then the
		/// component's node and hash entry are dropped, and the host destroys the component. Called
		/// off the UI thread, it re-invokes itself on that thread, like the other handlers below.
		/// </summary>
		private void DeleteComponent(IComponent component)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ComponentMethodInvoker(DeleteComponent), new object[] { component });
			}
			else
			{
				// first kill all child components
				foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(component))
				{
					// For properties that specify their contents, or are components themselves,
					// destroy them with the component.
					if (prop.SerializationVisibility != DesignerSerializationVisibility.Hidden)
					{
						// A read-only property of component type is not deleted here; it can only
						// match the Content-list branch below.
						if (typeof(IComponent).IsAssignableFrom(prop.PropertyType) && !prop.IsReadOnly)
						{
							RaltaRix.Serialization.SerializeAsReferenceAttribute att = prop.Attributes[typeof(RaltaRix.Serialization.SerializeAsReferenceAttribute)] as RaltaRix.Serialization.SerializeAsReferenceAttribute;
							// A missing attribute is treated the same as one that does not ask for
							// by-reference serialization, so the sub-component counts as owned and
							// is deleted.
							if (att == null || !att.ShouldSerializeAsReference)
							{
								IComponent sub = prop.GetValue(component) as IComponent;
								if (sub != null)
								{
									DeleteComponent(sub);
								}
							}
						}
						else if (prop.SerializationVisibility == DesignerSerializationVisibility.Content &&
							typeof(IList).IsAssignableFrom(prop.PropertyType))
						{
							IList items = prop.GetValue(component) as IList;
							if (items != null)
							{
								// create new array to enumerate as we need to remove from original collection
								object[] copy = new object[items.Count];
								items.CopyTo(copy, 0);
								
								// delete all subcomponents and remove them from the collection
								foreach (object subObj in copy)
								{
									if (subObj is IComponent)
									{
										DeleteComponent((IComponent)subObj);
										items.Remove(subObj);
									}
								}
							}
						}
					}
				}
				
				// remove tree node
				if (mNodeHash.Contains(component))
				{
					TreeNode node = mNodeHash[component] as TreeNode;
					if (node != null)
					{
						node.Remove();
					}
					mNodeHash.Remove(component);
				}
				
				// remove the component from the host (dispose it)
				mDesignerHost.DestroyComponent(component);
			}
		}
		
		/// <summary>
		/// Uses the site name as the node text, as CreateNode does; a component that has no node is
		/// ignored.
		/// </summary>
		private void RenameComponent(IComponent component)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ComponentMethodInvoker(RenameComponent), new object[] { component });
			}
			else
			{
				if (component != null)
				{
					// look up the component node and rename it
					if (component == mAdapter)
					{
						nodAdapter.Text = mAdapter.Site.Name;
					}
					else
					{
						TreeNode node = mNodeHash[component] as TreeNode;
						if (node != null)
						{
							node.Text = ((IControl)component).Site.Name;
						}
					}
				}
			}
		}

		/// <summary>
		/// Components without a node are ignored, so selecting something outside this adapter
		/// leaves the tree selection unchanged.
		/// </summary>
		private void SelectComponent(IComponent component)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ComponentMethodInvoker(SelectComponent), new object[] { component });
			}
			else
			{
				if (component != null)
				{
					// look up the component node and select it
					if (component == mAdapter)
					{
						// select adapter node
						mSelectingComponent = true;
						try { tvwControls.SelectedNode = nodAdapter; } finally { mSelectingComponent = false; }
					}
					else
					{
						TreeNode node = mNodeHash[component] as TreeNode;
						if (node != null)
						{
							mSelectingComponent = true;
							try { tvwControls.SelectedNode = node; } finally { mSelectingComponent = false; }
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Moves a control's node under its new parent, or under the adapter node when Parent is
		/// null. If the control has no node yet, one is created, which also registers it and hooks
		/// its events. For example, moving Button1 from Panel1 to Panel2 removes its node from
		/// Panel1's nodes and adds it to Panel2's. The parent's node is looked up in mNodeHash.
		/// </summary>
		private void SetControlParent(IControl control)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ControlMethodInvoker(SetControlParent), new object[] { control });
			}
			else
			{
				if ((control != null) && (control.Adapter == mAdapter))
				{
					// get existing node
					TreeNode node = mNodeHash[control] as TreeNode;
					if (node == null)
					{
						// create new node
						node = CreateNode(control);
					}
					else
					{
						// remove existing tree node
						node.Remove();
					}
					
					// add tree node to new parent, search for parent's tree node
					TreeNodeCollection nodes = null;
					if (control.Parent != null)
					{
						TreeNode parentNode = mNodeHash[control.Parent] as TreeNode;
						nodes = parentNode.Nodes;
					}
					else
					{
						// top level node, use adapter node
						nodes = nodAdapter.Nodes;
					}
					nodes.Add(node);
				}
			}
		}
		
		/// <summary>
		/// The parent's node must already be in mNodeHash. The parent is expanded so that the new
		/// child is visible.
		/// </summary>
		private void AddControl(IControl control)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ControlMethodInvoker(AddControl), new object[] { control });
			}
			else
			{
				if ((control != null) && (control.Adapter == mAdapter))
				{
					// create new node
					TreeNode node = CreateNode(control);
					
					if (control.Parent != null)
					{
						// add to parent node
						TreeNode parentNode = (TreeNode)mNodeHash[control.Parent];
						parentNode.Nodes.Add(node);
						parentNode.Expand();
					}
					else
					{
						// top level node, use adapter node
						nodAdapter.Nodes.Add(node);
					}
				}
			}
		}
		
		/// <summary>
		/// Detaches the control's node from the tree; controls that belong to another adapter are
		/// ignored.
		/// </summary>
		private void RemoveControl(IControl control)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ControlMethodInvoker(RemoveControl), new object[] { control });
			}
			else
			{
				if ((control != null) && (control.Adapter == mAdapter))
				{
					// search for control's tree node
					TreeNode node = mNodeHash[control] as TreeNode;
					if (node != null)
					{
						node.Remove();
					}
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Redraws a node's icon so that the match overlay follows the control's IsCreated state
		/// after its Created or Destroyed events.
		/// </summary>
		private void ResetControlImage(IControl control)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new ControlMethodInvoker(ResetControlImage), new object[] { control });
			}
			else
			{
				if (control != null)
				{
					// search for control's tree node
					TreeNode node = mNodeHash[control] as TreeNode;
					if (node != null)
					{
						SetNodeImage(node, control);
					}
				}
			}
		}

		#region Control Level Methods
		
		private void OnControlCreated(object sender, EventArgs e)
		{
			ResetControlImage((IControl)sender);
		}
		
		private void OnControlDestroyed(object sender, EventArgs e)
		{
			ResetControlImage((IControl)sender);
		}
		
		private void OnNodeSelected(object sender, EventArgs e)
		{
			if (tvwControls.SelectedNode != null)
			{
				IComponent node = tvwControls.SelectedNode.Tag as IComponent;
				if (node != null)
				{
					mSelectionService.SetSelectedComponents(new IComponent[] { node });
				}
			}
		}
		
		/// <summary>
		/// Tags the node with its component, which the click, select and delete handlers read back.
		/// Hashtable.Add throws if the component already has a node.
		/// </summary>
		private TreeNode CreateNode(IComponent component)
		{
			TreeNode node = new TreeNode(component.Site.Name);
			mNodeHash.Add(component, node);
			
			// track controls
			node.Tag = component;
			if (component is IControl)
			{
				IControl ctrl = (IControl)component;
				ctrl.Created  += new EventHandler(OnControlCreated);
	            ctrl.Destroyed  += new EventHandler<ControlDestroyedEventArgs>(OnControlDestroyed);
			}
			
			SetNodeImage(node, component);
			return node;
		}
		
		private void DestroyNode(TreeNode node)
		{
			node.Remove();
			mNodeHash.Remove(node.Tag);
			
			// remove control events
			if (node.Tag is IControl)
			{
				IControl ctrl = (IControl)node.Tag;
				ctrl.Created  -= new EventHandler(OnControlCreated);
	            ctrl.Destroyed  -= new EventHandler<ControlDestroyedEventArgs>(OnControlDestroyed);
			}
		}
		
		/// <summary>
		/// Depth-first: each node is added before its children are built. For example, Panel1
		/// holding Button1 gives Panel1 under the given collection and Button1 under Panel1.
		/// </summary>
		private void CreateNodes(TreeNodeCollection nodes, ControlList controls)
		{
			foreach (IControl control in controls)
			{
				TreeNode node = CreateNode(control);
				nodes.Add(node);
				CreateNodes(node.Nodes, control.Controls);
			}
		}
		
		/// <summary>
		/// Clones the class icon so that drawing the overlay never changes the shared source image.
		/// For a 16x16 icon, the overlay rectangle starts at (0, 16 - 7 = 9) and is 7x7, which
		/// fills the bottom-left corner.
		/// </summary>
		private void SetNodeImage(TreeNode node, IComponent component)
		{
			// intialize node image with class icon
			bool isMatching = (component is IControl) && ((IControl)component).IsCreated;
			Image smallImage = RaltaRix.ImageHelper.GetSmallImageFromAttribute(component.GetType());
			Image composite = (Image)smallImage.Clone();
			
			if (isMatching)
			{
				// create composite image (class icon with match icon)
				using (Graphics gr = Graphics.FromImage(composite))
				{
					gr.DrawImage(mMatchImage, new Rectangle(0, composite.Height - 7, 7, 7));
					gr.Flush();
				}
			}
			
			// dump in image list
			int index = node.ImageIndex;
			// A new TreeNode has ImageIndex -1, so its first call appends an image. Later calls
			// dispose the old image in that slot and overwrite it, so each node keeps a single
			// slot.
			if (index > -1)
			{
				// dispose existing composite image and overwrite it
				using (tvwControls.ImageList.Images[index]) { tvwControls.ImageList.Images[index] = composite; }
			}
			else
			{
				// tag node with new composite image
				index = tvwControls.ImageList.Images.Add(composite, tvwControls.BackColor);
			}
			node.SelectedImageIndex = index;
			node.ImageIndex = index;
		}
		
		#endregion

		/// <summary>
		/// A designer-only control only shows its message and is never deleted. Any other control
		/// is deleted after a Yes confirmation: first it is removed from its parent's Controls, or
		/// from the adapter's Controls at top level, and then DeleteComponent destroys it with its
		/// owned children.
		/// </summary>
		private void mniDelete_Click(object sender, EventArgs e)
		{
			TreeNode node = tvwControls.SelectedNode;
			if ((node != null) && (node.Tag != null) && (node.Tag is IControl))
			{
				IControl ctrl = (IControl)node.Tag;
				if (ctrl is IDesignerOnlyControl)
				{
					MessageBox.Show(this, ((IDesignerOnlyControl)ctrl).DesignerMessage, "Designer Only Control", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{
					string message = String.Format("Are you sure you want to delete {0} and all its children?", ctrl.Site.Name);
					if (MessageBox.Show(this, message, "Confirm Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
					     // remove control from any collection it might be in
						if (ctrl.Parent == null) 
						    mAdapter.Controls.Remove(ctrl);
						else 
						    ctrl.Parent.Controls.Remove(ctrl);
						
					     DeleteComponent(ctrl);
					}
				}
			}
		}

		/// <summary>
		/// A right-click selects the node under the cursor, so the context menu acts on that node;
		/// AfterSelect also passes the new selection on to the service.
		/// </summary>
		private void tvwControls_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				TreeNode node = tvwControls.GetNodeAt(e.X, e.Y);
				if (node != null)
				{
					tvwControls.SelectedNode = node;
				}
			}
		}

		/// <summary>
		/// Delete, including its Del shortcut, is disabled when no node is selected and when the
		/// adapter's root node is selected.
		/// </summary>
		private void mnuControls_Popup(object sender, EventArgs e)
		{
			mniDelete.Enabled = ((tvwControls.SelectedNode != null) && (tvwControls.SelectedNode.Tag != mAdapter));
		}

		/// <summary>
		/// Clicking a node that is already selected raises no AfterSelect, so the click sends the
		/// selection to the service again.
		/// </summary>
		private void tvwControls_Click(object sender, EventArgs e)
		{
			if (tvwControls.SelectedNode != null)
			{
				mSelectionService.SetSelectedComponents(new object[] { tvwControls.SelectedNode.Tag });
			}
		}

		private void tvwControls_AfterSelect(object sender, TreeViewEventArgs e) {
			if (!mSelectingComponent)
				mSelectionService.SetSelectedComponents(new object[] { e.Node.Tag });
		}
		#endregion
	}
}
