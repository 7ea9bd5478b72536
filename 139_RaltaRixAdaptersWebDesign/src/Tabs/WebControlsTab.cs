/*
 * Lists the browsers and frames reported by a running-target service as a tree, lists the HTML
 * elements of the selected document in a list view, and shows whichever tree node or list item is
 * picked in a property grid. Initialize must run before anything else, because it fetches the
 * designer-container and shell services and creates the image cache that later calls depend on.
 * Each browser and frame object in the tree is subscribed to its Disposed event, and any disposal
 * clears the tree, the list and the grid. The list can be narrowed by tag name, and for INPUT
 * elements also by input type. One context menu, shared by the tree and the list, is rebuilt each
 * time it opens from the object under the mouse. Shell state changes switch the grid and the
 * Create Control item between editable and read-only.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Design.Tabs;
using RaltaRix.Adapters.Design.UserControls;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using BaseApplicationException=Torrovio.Exceptions.BaseApplicationException;

namespace RaltaRix.Adapters.Web.Design.Tabs
{
    /// <summary>
    /// A <see cref="UserControl"/>-derived class that serves as a tab of the adapter designer.
	/// This tab provides a lower-level abstraction for the Web controls included on
	/// a web "form" than the normal "Web Page" tab provides.  This allows a developer to
	/// automate some Web pages which might otherwise be difficult to automate using
	/// traditional Web browser Web Control probes.
    /// </summary>
    /// <seealso cref="IAdapterDesignerControlTab"/>
	[ToolboxItem(false)]
    public sealed class WebControlsTab : UserControl, IAdapterDesignerControlTab
	{
		/// <summary>
		/// Used as the node title when a document's Title is null or empty.
		/// </summary>
		private const string UNTITILED_DOUCMENT_CAPTION = "Untitiled";
		/// <summary>
		/// Assigned in Initialize; RunningInternetExplorerListService and ShowContextMenuForItem
		/// both dereference it, so they need Initialize to have run first.
		/// </summary>
		private ITargetDesignerContainer mTargetDesignerContainer;
		private IDesignerShell mDesignerShell;
		/// <summary>
		/// Starts true and is cleared by any shell state other than Designing; it drives whether
		/// the grid and the Create Control item are enabled.
		/// </summary>
		private bool mDesigning = true;
		/// <summary>
		/// Caches the image-list index for each Type so that each icon is added to imgWebControls
		/// only once; created in Initialize, so GetImageIndex fails if it runs before that.
		/// </summary>
		private Hashtable mTypeToImageListHash;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel pnlWebControls;
		private System.Windows.Forms.GroupBox gbxWebControls;
		private System.Windows.Forms.Panel pnlSelectedWebControl;
		private System.Windows.Forms.GroupBox gbxSelectedWebControl;
		private System.Windows.Forms.Panel pnlPropertyGrid;
		private System.Windows.Forms.PropertyGrid grdSelectedWebControl;
		private System.Windows.Forms.Splitter splitter;
		private System.Windows.Forms.Button btnListControls;
		private System.Windows.Forms.ContextMenuStrip mnuWebControls;
		private System.Windows.Forms.ComboBox cbxWebControlFilter;
		private System.Windows.Forms.Button btnListBrowsers;
		private System.Windows.Forms.ImageList imgWebControls;
		private System.Windows.Forms.ListView lvwWebControls;
		private System.Windows.Forms.ColumnHeader colType;
		private System.Windows.Forms.ColumnHeader colId;
		private System.Windows.Forms.Panel pnlBrowsers;
		private System.Windows.Forms.Panel pnlWebControlsBottom;
		private System.Windows.Forms.Splitter splitterWebControls;
		private System.Windows.Forms.TreeView tvwBrowsers;
		private System.Windows.Forms.Label lblFilterCaption;

		/// <summary>
		/// Combo captions, kept index-aligned with mHtmlElementFilterText and
		/// HtmlElementFilterType; an entry added here must be added to both at the same position.
		/// </summary>
		private static string[] mHtmlElementFilterCaptions = 
			{
				"<List All Controls>",
				"A",
				"APPLET",
				"BUTTON",
				"FORM",
				"FRAME",
				"IMAGE",
				"INPUT",
				@"INPUT type='" + InputType.Button + @"'",
				@"INPUT type='" + InputType.CheckBox + @"'",
				@"INPUT type='" + InputType.File + @"'",
				@"INPUT type='" + InputType.Hidden + @"'",
				@"INPUT type='" + InputType.Password + @"'",
				@"INPUT type='" + InputType.Radio + @"'",
				@"INPUT type='" + InputType.Reset + @"'",
				@"INPUT type='" + InputType.Submit + @"'",
				@"INPUT type='" + InputType.Text + @"'",
				"IFRAME",
				"OBJECT",
				"SELECT",
				"TABLE",
				"TH",
				"TD",
				"TR",
				"TEXTAREA",
			};
		/// <summary>
		/// Tag names passed to GetElementsByTagName for each combo index; index 0 is never read
		/// because All returns early, and every INPUT-type row queries INPUT and is narrowed later
		/// by FilterElements.
		/// </summary>
		private static string[] mHtmlElementFilterText = 
			{
				"",
				"A",
				"APPLET",
				"BUTTON",
				"FORM",
				"FRAME",
				"IMG",
				"INPUT",
				"INPUT",
				"INPUT",
				"INPUT",
				"INPUT",
				"INPUT",
				"INPUT",
				"INPUT",
				"INPUT",
				"INPUT",
				"IFRAME",
				"OBJECT",
				"SELECT",
				"TABLE",
				"TH",
				"TD",
				"TR",
				"TEXTAREA",
			};

		/// <summary>
		/// Each value equals a combo index, so SelectedIndex can be cast straight to this type; for
		/// example, index 9 is InputCheckbox.
		/// </summary>
		private enum HtmlElementFilterType
		{
			All = 0,
			Anchor,
			Applet,
			Button,
			Form,
			Frame,
			Image,
			Input,
			InputButton,
			InputCheckbox,
			InputFile,
			InputHidden,
			InputPassword,
			InputRadio,
			InputReset,
			InputSubmit,
			InputText,
			IFrame,
			Object,
			Select,
			Table,
			TableHeadCell,
			TableCell,
			TableRow,
			TextArea,
		}

		public WebControlsTab()
        {
		    InitializeComponent();

            // Fills the filter combo and preselects index 0, which lists every element.
            cbxWebControlFilter.Items.AddRange(mHtmlElementFilterCaptions);
			cbxWebControlFilter.SelectedIndex = 0;
        }

        #region IAdapterDesignerControlTab Implementation

        /// <summary>
        /// Initializes this <see cref="WebControlsTab"/>.
        /// </summary>
        public void Initialize(IAdapter adapter)
        {
			// Rejects adapters that do not implement IWindowsAdapter before any service is looked
			// up.
			if (!(adapter is IWindowsAdapter))
			{
				throw new NotSupportedException("Adapter does not implement IWindowsAdapter.");
			}

			mTargetDesignerContainer =
				adapter.Site.GetService(typeof (ITargetDesignerContainer)) as ITargetDesignerContainer;
			// Without this container no running-browser service or target designers can be
			// reached, so the tab refuses to initialize.
			if (mTargetDesignerContainer == null)
			{
				throw new ServiceNotAvailableException(typeof(ITargetDesignerContainer));
			}
			// Must exist before any node or list item is added, because GetImageIndex reads it.
			mTypeToImageListHash = new Hashtable();
            // With no tree selection yet, this disables the List Web Controls button.
            UpdateControls();

			mDesignerShell = adapter.Site.GetService(typeof(IDesignerShell)) as IDesignerShell;
			if (mDesignerShell == null)
			{
				throw new ServiceNotAvailableException(typeof(IDesignerShell));
			}
			// Removed again in Dispose so the shell does not keep this control alive.
			mDesignerShell.StateChange += DesignerShell_StateChange;
			// Applies the initial designing state to the grid.
			ShellStateUpdate();
        }

		public string GetTabText(IAdapter adapter)
		{
			IWindowsAdapter windowsAdapter = adapter as IWindowsAdapter;
			// Adapters reporting IsUWA get the legacy caption; all others, including non-Windows
			// adapters, get the normal one.
			if (windowsAdapter != null && windowsAdapter.IsUWA)
			{
				return TabConsts.LEGACY_WEB_CONTROLS_TAB;
			}
			return TabConsts.WEB_CONTROLS_TAB;
		}

		#endregion // IAdapterDesignerControlTab Implementation

		#region Event Handlers

		private void BrowserAndFrameDisposedEventHandler(object sender, System.EventArgs e)
		{
			// Skips the clear when the control's handle does not exist yet; otherwise the disposal
			// of any one browser or frame wipes the whole tree, the list and the grid.
			if (Created)
			{
				this.ClearBrowserAndControls();
			}
		}

		private void btnListBrowsers_Click(object sender, System.EventArgs e)
		{
			Diagnostic.TraceInfo(
				TraceCategory.ADAPTERS,
				null,
				this,
				"Web Controls Tab: LIST BROWSERS AND FRAMES button clicked");

			// Does nothing when the container offers no running-browser service.
			if (RunningInternetExplorerListService != null)
			{
				this.Cursor = Cursors.WaitCursor;
				// The finally restores the cursor even when listing throws.
				try
				{
					ListBrowsers();
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

		private void btnListControls_Click(object sender, System.EventArgs e)
		{
			Diagnostic.TraceInfo(
				TraceCategory.ADAPTERS,
				null,
				this,
				string.Format("Web Controls Tab: LIST WEB CONTROLS button clicked - Filter = '{0}'", cbxWebControlFilter.Text));

			this.Cursor = Cursors.WaitCursor;
			try
			{
				ListWebControls();
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}	

		private void tvwBrowsers_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// AfterSelect fires only when the selection changes, so the Click handler below also
			// inspects the node when an already selected node is clicked again.
			InspectActiveBrowserControl();
		}

		private void tvwBrowsers_Click(object sender, System.EventArgs e)
		{
			InspectActiveBrowserControl();
		}

		private void lvwWebControls_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			// Click re-inspects as well, so clicking the selected item restores it in the grid
			// after a tree node was shown there.
			InspectActiveWebControl();
		}

		private void lvwWebControls_Click(object sender, System.EventArgs e)
		{
			InspectActiveWebControl();
		}

		private void cbxWebControlFilter_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter in the filter box runs the listing; marking it handled stops further
			// processing of the key.
			if (cbxWebControlFilter.Enabled && e.KeyChar == '\r')
			{
				btnListControls.PerformClick();
				e.Handled = true;
			}
		}

		private void mnuWebControls_Opening(object sender, CancelEventArgs e)
		{
			// The menu is shared by the tree and the list, so SourceControl decides which of the
			// two is searched for the object under the mouse.
			ContextMenuStrip mnu = sender as ContextMenuStrip;
			if (mnu == null)
			{
				throw new BaseApplicationException("Sender was not a ContextMenuStrip.");
			}

			// Stays null when the mouse is over empty space or over an error node, which has no
			// Tag; the menu is still rebuilt, minus the designer items.
			HtmlObject targetObject = null;

			if (mnu.SourceControl == tvwBrowsers)
			{
				// Cursor.Position is in screen coordinates and has to be converted to the
				// control's client coordinates before hit-testing.
				Point position = tvwBrowsers.PointToClient(Cursor.Position);
				TreeNode node = tvwBrowsers.GetNodeAt(position);
				if (node != null)
				{
					targetObject = node.Tag as HtmlObject;
				}
			}
			else
			{
				Point position = lvwWebControls.PointToClient(Cursor.Position);
				ListViewItem item = lvwWebControls.GetItemAt(position.X, position.Y);
				if (item != null)
				{
					targetObject = item.Tag as HtmlObject;
				}
			}


			// The HtmlObject is passed where an ITarget is expected.
			ShowContextMenuForItem(targetObject);
		}

		private void DesignerShell_StateChange(object sender, StateChangeEventArg e)
		{
			// Any state other than Designing counts as not designing.
			mDesigning = e.CurrentState == DesignerShellState.Designing;
			ShellStateUpdate();
		}

		/// <summary>
		/// Enables or disables controls depending on whether this tab is in Design mode or Debug mode.
		/// </summary>
		private void ShellStateUpdate()
		{
			grdSelectedWebControl.Enabled = mDesigning;
		}

		#endregion // Event Handlers

		#region Private Methods

		/// <summary>
		/// Clears the browsers list, the web controls, property grid, and updates controls.
		/// </summary>
		private void ClearBrowserAndControls()
		{
			// when we are doing this in reponse to an event on a non UI thread, we'll need to invoke
			if (InvokeRequired)
			{
				// Re-queues the call on the UI thread without blocking the raising thread, then
				// returns so that no control is touched from the wrong thread.
				BeginInvoke(new MethodInvoker(this.ClearBrowserAndControls));
				return;
			}

			// The tree is cleared first so that its Disposed handlers are detached before the
			// nodes are dropped.
			ClearBrowsersList();
			lvwWebControls.Items.Clear();
			SetPropertyGridObject(null);
			UpdateControls();
		}

		/// <summary>
		/// Removes the Disposed event handler from each node's target and clears the treeview.
		/// </summary>
		private void ClearBrowsersList()
		{
			// Detaching first stops the objects being removed from later clearing a freshly built
			// tree, and removes their references to this control.
			DetachDisposedEventFromBrowsersAndFrames(tvwBrowsers.Nodes);
			tvwBrowsers.Nodes.Clear();
		}

		/// <summary>
		/// Removes the Disposed event handler from each node's target.
		/// </summary>
		private void DetachDisposedEventFromBrowsersAndFrames(TreeNodeCollection nodes)
		{
			// Depth-first, so frames nested at any level are detached too.
			foreach (TreeNode node in nodes)
			{
				HtmlObject htmlObject = node.Tag as HtmlObject;
				if (htmlObject != null)
				{
					htmlObject.Disposed -= BrowserAndFrameDisposedEventHandler;
				}
				DetachDisposedEventFromBrowsersAndFrames(node.Nodes);
			}
		}

		/// <summary>
		/// Inspects the selected node in the treeview of browsers.
		/// </summary>
		private void InspectActiveBrowserControl()
		{
			// With no selection the grid and the list are left untouched; UpdateControls then
			// disables the list button.
			if (tvwBrowsers.SelectedNode != null)
			{
				SetPropertyGridObject(tvwBrowsers.SelectedNode.Tag);
				// Existing list items belong to the previously selected document, so they are
				// discarded.
				lvwWebControls.Items.Clear();
			}

			UpdateControls();
		}

		/// <summary>
		/// Clears the list of Browsers and Frames and lists all currently open Browsers in the treeview.
		/// </summary>
		private void ListBrowsers()
		{
			// Suspends tree repainting while nodes are rebuilt; EndUpdate in the finally runs even
			// if something throws.
			tvwBrowsers.BeginUpdate();
			try
			{
				ClearBrowsersList();
				if (RunningInternetExplorerListService != null)
				{
					
					foreach (InternetExplorerServer browser in RunningInternetExplorerListService.Targets)
					{
						// Each browser is guarded separately, so one inaccessible browser becomes
						// an error node instead of ending the whole listing.
						try
						{
							// && binds tighter than ||, so this skips a disposed server, or a
							// server whose Browser is non-null and disposed; a null Browser does
							// not skip.
							if (browser.IsDisposed || browser.Browser != null && browser.Browser.IsDisposed)
							{
								continue;
							}
							AddBrowserNode(browser.Document);
						}
						catch (Exception exception)
						{
							AddBrowserExceptionNode(exception);
						}
					}

					if (tvwBrowsers.Nodes.Count > 0)
					{
						// Selecting the first node raises AfterSelect, which puts it in the grid
						// and enables List Web Controls.
						tvwBrowsers.SelectedNode = tvwBrowsers.Nodes[0];
						tvwBrowsers.ExpandAll();
					}

					UpdateControls();
				}
			}
			finally
			{
				tvwBrowsers.EndUpdate();
			}
		}

		/// <summary>
		/// Adds a Browser node to the Tree.
		/// </summary>
		private void AddBrowserNode(HtmlDocument browserDocument)
		{
			// Null or disposed documents get no node.
			if (browserDocument == null || browserDocument.IsDisposed)
				return;

			TreeNode browserNode = AddBrowserOrFrameNode(null, browserDocument);
			AddChildFrameNodes(browserNode, browserDocument);
		}

		/// <summary>
		/// Adds a Browser node to the Tree that indicates and error.
		/// </summary>
		private void AddBrowserExceptionNode(Exception exception)
		{
			// This node has no Tag, so selecting it gives no document and inspecting it clears the
			// grid.
			TreeNode errorNode = new TreeNode("Unable to access browser: " + exception.Message);
			tvwBrowsers.Nodes.Add(errorNode);

			Diagnostic.TraceInfo(
				TraceCategory.ADAPTERS,
				null,
				this,
				string.Format("Web Controls Tab: Unable to access browser: {0}", exception));
		}

		/// <summary>
		/// Recursively adds children nodes to nodes representing the window documents.
		/// </summary>
		private void AddChildFrameNodes(TreeNode parentNode, HtmlDocument document)
		{
			// Only entries that are HtmlFrameElement get a node; each frame's own document is then
			// searched for further frames, so nesting to any depth shows up.
			foreach (HtmlElement childHtmlElement in document.Frames)
			{
				HtmlFrameElement htmlFrameElement = childHtmlElement as HtmlFrameElement;
				if (htmlFrameElement != null)
				{
					TreeNode frameNode = AddBrowserOrFrameNode(parentNode, htmlFrameElement);
					AddChildFrameNodes(frameNode, htmlFrameElement.FrameBrowser.Document);
				}
			}
		}

		/// <returns>The node added to the tree.</returns>
		private TreeNode AddBrowserOrFrameNode(TreeNode parentNode, HtmlObject htmlObject)
		{
			HtmlDocument document;
			// A frame node takes its text from the frame browser's document; any other object uses
			// its own Document.
			if (htmlObject is HtmlFrameElement)
			{
				document = (htmlObject as HtmlFrameElement).FrameBrowser.Document;
			}
			else
			{
				document = htmlObject.Document;
			}

			string title = document.Title;
			if (string.IsNullOrEmpty(document.Title))
			{
				title = UNTITILED_DOUCMENT_CAPTION;
			}

			string url = string.Empty;
			if (!string.IsNullOrEmpty(document.Url.ToString()))
			{
				url = " (" + document.Url + ")";
			}

			string sHwnd = WindowHelper.HwndToString(document.WindowHandle);
			string sDocID = string.Format("[DocID:{0:X}]", document.DocumentId);
			// For example, title "Home" and DocumentId 255 give "Home[DocID:FF]" followed by the
			// HwndToString text and " (url)".
			TreeNode node = new TreeNode(title + sDocID + sHwnd + url);
			node.Tag = htmlObject;
			// The selected image is the same as the normal one, so the icon does not change when a
			// node is selected.
			node.ImageIndex = GetImageIndex(htmlObject);
			node.SelectedImageIndex = node.ImageIndex;

			// Detached again by DetachDisposedEventFromBrowsersAndFrames whenever the tree is
			// cleared.
			htmlObject.Disposed += BrowserAndFrameDisposedEventHandler;
			if (parentNode == null)
			{
				tvwBrowsers.Nodes.Add(node);
			}
			else
			{
				parentNode.Nodes.Add(node);
			}

			return node;
		}

		/// <summary>
		/// Inspects the selected Web Control in the list box.
		/// </summary>
		private void InspectActiveWebControl()
		{
			// MultiSelect is off, so at most one item can be selected.
			if (lvwWebControls.SelectedItems.Count > 0)
			{
				SetPropertyGridObject(lvwWebControls.SelectedItems[0].Tag);
			}
			else
			{
				SetPropertyGridObject(null);
			}
		}

		/// <summary>
		/// Clears the list of Web Controls and lists all currently open Web Controls in the list box.
		/// </summary>
		private void ListWebControls()
		{
			// Clears the grid before the items it might be showing are removed.
			SetPropertyGridObject(null);
			lvwWebControls.BeginUpdate();

			try
			{
				lvwWebControls.Items.Clear();

				// Null when nothing or an error node is selected; the list then stays empty.
				if (SelectedHtmlDocument != null)
				{
					AddElementsFromHtmlDocument(SelectedHtmlDocument);
					if (lvwWebControls.Items.Count > 0)
					{
						// Selecting the first item raises ItemSelectionChanged, which shows it in
						// the grid.
						lvwWebControls.Items[0].Selected = true;
						BestFitWebControlsColumns();
					}
				}
			}
			finally
			{
				lvwWebControls.EndUpdate();
			}
		}

		private void AddElementsFromHtmlDocument(HtmlDocument htmlDocument)
		{
			HtmlElementCollection elements = GetFilterElementsFromDocument(htmlDocument);

			foreach (HtmlElement element in elements)
			{
				AddWebControlItem(element);
			}
		}

		private void AddWebControlItem(HtmlElement element)
		{
			ListViewItem item = new ListViewItem();

			item.Tag = element;

			// INPUT items show their type, so for an element with tag INPUT and type CheckBox the
			// text is INPUT type="CheckBox".
			if (element is HtmlInputElement)
			{
				HtmlInputElement inputElement = element as HtmlInputElement;
				item.Text = string.Format(@"{0} type=""{1}""", element.TagName, inputElement.Type);
			}
			else
			{
				item.Text = element.TagName;
			}

			if (!string.IsNullOrEmpty(element.Id))
			{
				item.ToolTipText = item.Text + " : " + element.Id;
			}
			else
			{
				item.ToolTipText = item.Text;
			}

			// Fills the ID column; the value may be empty.
			item.SubItems.Add(element.Id);
			item.ImageIndex = GetImageIndex(element);

			lvwWebControls.Items.Add(item);
		}

		private void BestFitWebControlsColumns()
		{
			// Each column ends up as wide as the larger of its content and its header: content 120
			// with header 80 keeps 120; content 50 with header 80 keeps 80.
			foreach (ColumnHeader column in lvwWebControls.Columns)
			{
				column.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				int widthOfColumnContent = column.Width;
				column.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
				if (column.Width < widthOfColumnContent)
				{
					column.Width = widthOfColumnContent;
				}
			}
		}

		private HtmlElementCollection GetFilterElementsFromDocument(HtmlDocument htmlDocument)
		{
			// The All filter returns the whole document collection with no tag or type filtering.
			if (cbxWebControlFilter.SelectedIndex == (int) HtmlElementFilterType.All)
				return htmlDocument.All;

			string filterText;
			// SelectedIndex is -1 when the user has typed free text in the combo, and that text is
			// used directly as the tag name, for example DIV.
			if (cbxWebControlFilter.SelectedIndex > -1)
			{
				filterText = mHtmlElementFilterText[cbxWebControlFilter.SelectedIndex];
			}
			else
			{
				filterText = cbxWebControlFilter.Text;
			}

			// For instance, index 9 queries INPUT here, and FilterElements then keeps only
			// CheckBox inputs.
			HtmlElementCollection elements = htmlDocument.GetElementsByTagName(filterText);

			elements = FilterElements(elements);
			return elements;
		}

		/// <summary>
		/// Filters the web controls based upon the specific <see cref="InputType"/>, if applicable.
		/// </summary>
		private HtmlElementCollection FilterElements(HtmlElementCollection elements)
		{
			InputType inputTypeFilter;

			// Free-text filters are never narrowed by input type.
			if (cbxWebControlFilter.SelectedIndex < 0)
				return elements;

			switch ((HtmlElementFilterType) cbxWebControlFilter.SelectedIndex)
			{
				case HtmlElementFilterType.InputButton:
					inputTypeFilter = InputType.Button;
					break;

				case HtmlElementFilterType.InputCheckbox:
					inputTypeFilter = InputType.CheckBox;
					break;

				case HtmlElementFilterType.InputFile:
					inputTypeFilter = InputType.File;
					break;
				
				case HtmlElementFilterType.InputHidden:
					inputTypeFilter = InputType.Hidden;
					break;

				case HtmlElementFilterType.InputPassword:
					inputTypeFilter = InputType.Password;
					break;

				case HtmlElementFilterType.InputRadio:
					inputTypeFilter = InputType.Radio;
					break;

				case HtmlElementFilterType.InputReset:
					inputTypeFilter = InputType.Reset;
					break;

				case HtmlElementFilterType.InputSubmit:
					inputTypeFilter = InputType.Submit;
					break;

				case HtmlElementFilterType.InputText:
					inputTypeFilter = InputType.Text;
					break;
			
				// All, the plain tag filters and the unqualified INPUT filter come through
				// unchanged.
				default:
					return elements;
			}

			return FilterInputElements(elements, inputTypeFilter);
		}

		/// <summary>
		/// Filters the INPUT Web Controls based upon the specific <see cref="InputType"/>, if applicable.
		/// </summary>
		private static HtmlElementCollection FilterInputElements(HtmlElementCollection elements, InputType inputTypeFilter)
		{
			// Builds a new collection that holds only input elements of the requested type;
			// everything else is dropped.
			ArrayList list = new ArrayList();

			foreach (HtmlElement element in elements)
			{
				HtmlInputElement inputElement = element as HtmlInputElement;
				if (inputElement != null && inputElement.Type == inputTypeFilter)
				{
					list.Add(inputElement);
				}
			}

			return new HtmlElementCollection((HtmlElement[]) list.ToArray(typeof(HtmlElement)));
		}

		private void UpdateControls()
		{
			// List Web Controls works only when the tree selection resolves to a document.
			btnListControls.Enabled = SelectedHtmlDocument != null;
		}

        private HtmlDocument SelectedHtmlDocument
		{
			get
			{
				// A frame node resolves to its frame browser's document, any other HtmlObject to
				// its Document, and an error node or no selection to null.
				if (tvwBrowsers.SelectedNode != null)
				{
					HtmlObject htmlObject = tvwBrowsers.SelectedNode.Tag as HtmlObject;
					if (htmlObject is HtmlFrameElement)
					{
						return (htmlObject as HtmlFrameElement).FrameBrowser.Document;
					}
					else if (htmlObject != null)
					{
						return htmlObject.Document;
					}
				}

				return null;
			}
		}

		private void ShowContextMenuForItem(ITarget target)
		{
			// The menu is rebuilt each time it opens, so no items carry over from the last target.
			mnuWebControls.Items.Clear();

			Point position = tvwBrowsers.PointToClient(Cursor.Position);
			TreeNode node = tvwBrowsers.GetNodeAt(position);
			// Copy Subtree is offered whenever the tree has a node at the cursor position,
			// converted to the tree's client coordinates.
			if (node != null)
			{
				mnuWebControls.Items.Add(new CopyToClipboardMenuItem(node));
			}

			if (target != null)
			{
				// The direct cast requires that the container's designer for this target be an
				// InterrogationTargetDesigner; a null designer leaves only the copy item.
				InterrogationTargetDesigner designer = (InterrogationTargetDesigner) mTargetDesignerContainer.GetDesigner(target);
				if (designer != null)
				{
					DesignerVerbCollection verbs = designer.Verbs;

					// Create Control is offered only for targets that are not attached, and it is
					// disabled outside design mode.
					if (!target.IsAttached)
					{
						ToolStripMenuItem mnuCreate = new CreateControlMenuItem(designer);
						mnuCreate.Enabled = mDesigning;
						mnuWebControls.Items.Add(mnuCreate);

						if (verbs.Count > 0)
						{
							// Adding "-" to a ToolStrip item collection inserts a separator; it is
							// added only when verbs follow it.
							mnuWebControls.Items.Add("-");
						}
					}

					foreach (DesignerVerb verb in verbs)
					{
						mnuWebControls.Items.Add(new RaltaRix.Adapters.Design.UserControls.DesignerVerbMenuItem(verb));
					}
				}
			}
		}

		/// <summary>
		/// Sets the SelectedObject of the property grid.
		/// </summary>
		private void SetPropertyGridObject(object targetObject)
		{
			grdSelectedWebControl.SelectedObject = targetObject;

			// if the selected object is the one that the list view item is bound to, then
			// we highlight, otherwise we dont.
			bool result = ((lvwWebControls.SelectedItems.Count > 0) &&
				(lvwWebControls.SelectedItems[0].Tag == targetObject));

			// The list highlight stays visible when the list loses focus only while the grid shows
			// the list's own selected item; it is hidden when the grid shows a tree node.
			lvwWebControls.HideSelection = !result;
		}
	
		#endregion // Private Methods

		#region Overrides

		protected override void OnVisibleChanged(EventArgs e)
		{
			if (Visible)
			{
				// The right panel width is corrected whenever the tab becomes visible or lays out.
				RefreshLayout();
			}
			base.OnVisibleChanged(e);
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			if (Visible)
			{
				RefreshLayout();
			}

			base.OnLayout (levent);
		}

		private void RefreshLayout()
		{
			// This keeps the right panel within the splitter's limits. With Width 875, MinSize 100
			// and MinExtra 285: a right panel of 80 grows to 100; a left panel narrower than 285
			// sets the right panel to 875-285-5 = 585. A tab narrower than 385, such as Width 300,
			// splits it evenly: (300-5)/2 = 147.
			if (this.Width < this.splitter.MinSize + this.splitter.MinExtra)
			{
				this.pnlSelectedWebControl.Width = (this.Width - this.splitter.Width)/2;
			}
			else if (this.pnlSelectedWebControl.Width < this.splitter.MinSize)
			{
				this.pnlSelectedWebControl.Width = this.splitter.MinSize;
			}
			else if (this.pnlWebControls.Width < splitter.MinExtra)
			{
				this.pnlSelectedWebControl.Width = this.Width - this.splitter.MinExtra - this.splitter.Width;
			}
		}
		#endregion // Overrides

		#region ImageList

		private static Type GetImageTypeForInputElement(HtmlInputElement htmlInputElement)
		{
			// Maps input types to control types used only to choose an icon; Button, Reset and
			// Submit share one icon, and unlisted types use the HtmlInputElement icon.
			switch (htmlInputElement.Type)
			{
				case InputType.Button:
				case InputType.Reset:
				case InputType.Submit:
					return typeof(Button);

				case InputType.CheckBox:
					return typeof(CheckBox);

				case InputType.Hidden:
					return typeof(Controls.HiddenField);

				case InputType.Text:
					return typeof(TextBox);

				case InputType.Radio:
					return typeof (RadioButton);

				case InputType.Password:
					return typeof (MaskedTextBox);

				default:
					return typeof(HtmlInputElement);
			}
		}

		/// <summary>
		/// Gets the Image index for the specified <see cref="object"/>. If this
		/// is the first time the object is requested, the image will be added to the 
		/// ImageList. This is a more performant way of only showing the images that
		/// are needed to be shown.  This object supports <see cref="Attribute"/> lookups.
		/// </summary>
		private int GetImageIndex(object targetObject)
		{
			Type type = targetObject.GetType();
			// Input elements are keyed by the type chosen above rather than by their runtime type,
			// so each input type gets a matching icon.
			if (targetObject is HtmlInputElement)
			{
				type = GetImageTypeForInputElement(targetObject as HtmlInputElement);
			}

			int index;
			if (!mTypeToImageListHash.Contains(type))
			{
				Image image = ImageHelper.GetSmallImageFromAttribute(type);
				// imgWebControls starts empty and grows only here, so the first new type gets
				// index 0, the next 1, and so on.
				index = imgWebControls.Images.Add(image, Color.Transparent);
				mTypeToImageListHash.Add(type, index);
			}
			else
			{
				index = (int)mTypeToImageListHash[type];
			}
			return index;
		}

		#endregion // ImageList

		#region Properties

		private IRunningTargetListService<InternetExplorerServer> RunningInternetExplorerListService
		{
			// Looked up on every access and may be null; callers check for that before use.
			get { return mTargetDesignerContainer.GetService(typeof(IRunningTargetListService<InternetExplorerServer>)) as IRunningTargetListService<InternetExplorerServer>; }
		}

		#endregion // Properties

		#region Cleanup

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{ 
				components.Dispose();
			}
			if (disposing)
			{
				// Unsubscribes so that the shell no longer holds a reference to this disposed
				// control.
				if (mDesignerShell != null)
				{
					mDesignerShell.StateChange -= DesignerShell_StateChange;
					mDesignerShell = null;
				}
			}
			
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Builds the layout: a filling left panel with the browser tree above a horizontal
		/// splitter and the filtered element list, and a right-docked panel holding the property
		/// grid, separated from the left by a splitter. The tree and the list share one context
		/// menu and one image list.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pnlWebControls = new System.Windows.Forms.Panel();
			this.gbxWebControls = new System.Windows.Forms.GroupBox();
			this.pnlWebControlsBottom = new System.Windows.Forms.Panel();
			this.lblFilterCaption = new System.Windows.Forms.Label();
			this.btnListControls = new System.Windows.Forms.Button();
			this.lvwWebControls = new System.Windows.Forms.ListView();
			this.colType = new System.Windows.Forms.ColumnHeader();
			this.colId = new System.Windows.Forms.ColumnHeader();
			this.mnuWebControls = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.imgWebControls = new System.Windows.Forms.ImageList(this.components);
			this.cbxWebControlFilter = new System.Windows.Forms.ComboBox();
			this.splitterWebControls = new System.Windows.Forms.Splitter();
			this.pnlBrowsers = new System.Windows.Forms.Panel();
			this.tvwBrowsers = new System.Windows.Forms.TreeView();
			this.btnListBrowsers = new System.Windows.Forms.Button();
			this.pnlSelectedWebControl = new System.Windows.Forms.Panel();
			this.gbxSelectedWebControl = new System.Windows.Forms.GroupBox();
			this.pnlPropertyGrid = new System.Windows.Forms.Panel();
			this.grdSelectedWebControl = new System.Windows.Forms.PropertyGrid();
			this.splitter = new System.Windows.Forms.Splitter();
			this.pnlWebControls.SuspendLayout();
			this.gbxWebControls.SuspendLayout();
			this.pnlWebControlsBottom.SuspendLayout();
			this.pnlBrowsers.SuspendLayout();
			this.pnlSelectedWebControl.SuspendLayout();
			this.gbxSelectedWebControl.SuspendLayout();
			this.pnlPropertyGrid.SuspendLayout();
			this.SuspendLayout();
			// pnlWebControls
			this.pnlWebControls.Controls.Add(this.gbxWebControls);
			this.pnlWebControls.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlWebControls.Location = new System.Drawing.Point(0, 0);
			this.pnlWebControls.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.pnlWebControls.Name = "pnlWebControls";
			this.pnlWebControls.Padding = new System.Windows.Forms.Padding(9, 9, 9, 9);
			this.pnlWebControls.Size = new System.Drawing.Size(432, 635);
			this.pnlWebControls.TabIndex = 0;
			// gbxWebControls
			this.gbxWebControls.Controls.Add(this.pnlWebControlsBottom);
			this.gbxWebControls.Controls.Add(this.splitterWebControls);
			this.gbxWebControls.Controls.Add(this.pnlBrowsers);
			this.gbxWebControls.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbxWebControls.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbxWebControls.Location = new System.Drawing.Point(9, 9);
			this.gbxWebControls.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.gbxWebControls.Name = "gbxWebControls";
			this.gbxWebControls.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.gbxWebControls.Size = new System.Drawing.Size(414, 617);
			this.gbxWebControls.TabIndex = 0;
			this.gbxWebControls.TabStop = false;
			this.gbxWebControls.Text = "Web Controls";
			// pnlWebControlsBottom
			this.pnlWebControlsBottom.Controls.Add(this.lblFilterCaption);
			this.pnlWebControlsBottom.Controls.Add(this.btnListControls);
			this.pnlWebControlsBottom.Controls.Add(this.lvwWebControls);
			this.pnlWebControlsBottom.Controls.Add(this.cbxWebControlFilter);
			this.pnlWebControlsBottom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlWebControlsBottom.Location = new System.Drawing.Point(4, 253);
			this.pnlWebControlsBottom.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.pnlWebControlsBottom.Name = "pnlWebControlsBottom";
			this.pnlWebControlsBottom.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
			this.pnlWebControlsBottom.Size = new System.Drawing.Size(406, 361);
			this.pnlWebControlsBottom.TabIndex = 2;
			// lblFilterCaption
			this.lblFilterCaption.AutoSize = true;
			this.lblFilterCaption.Location = new System.Drawing.Point(154, 15);
			this.lblFilterCaption.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblFilterCaption.Name = "lblFilterCaption";
			this.lblFilterCaption.Size = new System.Drawing.Size(36, 15);
			this.lblFilterCaption.TabIndex = 6;
			this.lblFilterCaption.Text = "Filter:";
			// btnListControls
			this.btnListControls.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.btnListControls.Location = new System.Drawing.Point(6, 10);
			this.btnListControls.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.btnListControls.Name = "btnListControls";
			this.btnListControls.Size = new System.Drawing.Size(141, 27);
			this.btnListControls.TabIndex = 1;
			this.btnListControls.Text = "List Web Controls";
			this.btnListControls.UseVisualStyleBackColor = true;
			this.btnListControls.Click += new System.EventHandler(this.btnListControls_Click);
			// lvwWebControls
			this.lvwWebControls.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lvwWebControls.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.colType,
				this.colId});
			this.lvwWebControls.ContextMenuStrip = this.mnuWebControls;
			this.lvwWebControls.FullRowSelect = true;
			this.lvwWebControls.LabelWrap = false;
			this.lvwWebControls.Location = new System.Drawing.Point(6, 42);
			this.lvwWebControls.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.lvwWebControls.MultiSelect = false;
			this.lvwWebControls.Name = "lvwWebControls";
			this.lvwWebControls.ShowGroups = false;
			this.lvwWebControls.Size = new System.Drawing.Size(391, 310);
			this.lvwWebControls.SmallImageList = this.imgWebControls;
			this.lvwWebControls.StateImageList = this.imgWebControls;
			this.lvwWebControls.TabIndex = 3;
			this.lvwWebControls.UseCompatibleStateImageBehavior = false;
			this.lvwWebControls.View = System.Windows.Forms.View.Details;
			this.lvwWebControls.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lvwWebControls_ItemSelectionChanged);
			this.lvwWebControls.Click += new System.EventHandler(this.lvwWebControls_Click);
			// colType
			this.colType.Text = "Control Type";
			this.colType.Width = 170;
			// colId
			this.colId.Text = "ID";
			this.colId.Width = 146;
			// mnuWebControls
			this.mnuWebControls.Name = "mnuWebControls";
			this.mnuWebControls.Size = new System.Drawing.Size(181, 26);
			this.mnuWebControls.Opening += new System.ComponentModel.CancelEventHandler(this.mnuWebControls_Opening);
			// imgWebControls
			this.imgWebControls.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imgWebControls.ImageSize = new System.Drawing.Size(16, 16);
			this.imgWebControls.TransparentColor = System.Drawing.Color.Transparent;
			// cbxWebControlFilter
			this.cbxWebControlFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxWebControlFilter.Location = new System.Drawing.Point(202, 10);
			this.cbxWebControlFilter.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.cbxWebControlFilter.MaxDropDownItems = 25;
			this.cbxWebControlFilter.MaximumSize = new System.Drawing.Size(206, 0);
			this.cbxWebControlFilter.MinimumSize = new System.Drawing.Size(34, 0);
			this.cbxWebControlFilter.Name = "cbxWebControlFilter";
			this.cbxWebControlFilter.Size = new System.Drawing.Size(195, 23);
			this.cbxWebControlFilter.TabIndex = 0;
			this.cbxWebControlFilter.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cbxWebControlFilter_KeyPress);
			// splitterWebControls
			this.splitterWebControls.Cursor = System.Windows.Forms.Cursors.HSplit;
			this.splitterWebControls.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitterWebControls.Location = new System.Drawing.Point(4, 247);
			this.splitterWebControls.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.splitterWebControls.MinExtra = 100;
			this.splitterWebControls.MinSize = 100;
			this.splitterWebControls.Name = "splitterWebControls";
			this.splitterWebControls.Size = new System.Drawing.Size(406, 6);
			this.splitterWebControls.TabIndex = 9;
			this.splitterWebControls.TabStop = false;
			// pnlBrowsers
			this.pnlBrowsers.Controls.Add(this.tvwBrowsers);
			this.pnlBrowsers.Controls.Add(this.btnListBrowsers);
			this.pnlBrowsers.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlBrowsers.Location = new System.Drawing.Point(4, 19);
			this.pnlBrowsers.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.pnlBrowsers.Name = "pnlBrowsers";
			this.pnlBrowsers.Padding = new System.Windows.Forms.Padding(0, 0, 0, 9);
			this.pnlBrowsers.Size = new System.Drawing.Size(406, 228);
			this.pnlBrowsers.TabIndex = 1;
			// tvwBrowsers
			this.tvwBrowsers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tvwBrowsers.ContextMenuStrip = this.mnuWebControls;
			this.tvwBrowsers.HideSelection = false;
			this.tvwBrowsers.ImageIndex = 0;
			this.tvwBrowsers.ImageList = this.imgWebControls;
			this.tvwBrowsers.Location = new System.Drawing.Point(6, 33);
			this.tvwBrowsers.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.tvwBrowsers.Name = "tvwBrowsers";
			this.tvwBrowsers.SelectedImageIndex = 0;
			this.tvwBrowsers.Size = new System.Drawing.Size(391, 184);
			this.tvwBrowsers.TabIndex = 1;
			this.tvwBrowsers.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwBrowsers_AfterSelect);
			this.tvwBrowsers.Click += new System.EventHandler(this.tvwBrowsers_Click);
			// btnListBrowsers
			this.btnListBrowsers.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.btnListBrowsers.Location = new System.Drawing.Point(6, 3);
			this.btnListBrowsers.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.btnListBrowsers.Name = "btnListBrowsers";
			this.btnListBrowsers.Size = new System.Drawing.Size(205, 27);
			this.btnListBrowsers.TabIndex = 0;
			this.btnListBrowsers.Text = "List Browsers and Frames";
			this.btnListBrowsers.UseVisualStyleBackColor = true;
			this.btnListBrowsers.Click += new System.EventHandler(this.btnListBrowsers_Click);
			// pnlSelectedWebControl
			this.pnlSelectedWebControl.Controls.Add(this.gbxSelectedWebControl);
			this.pnlSelectedWebControl.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlSelectedWebControl.Location = new System.Drawing.Point(432, 0);
			this.pnlSelectedWebControl.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.pnlSelectedWebControl.Name = "pnlSelectedWebControl";
			this.pnlSelectedWebControl.Padding = new System.Windows.Forms.Padding(5, 9, 9, 9);
			this.pnlSelectedWebControl.Size = new System.Drawing.Size(443, 635);
			this.pnlSelectedWebControl.TabIndex = 1;
			// gbxSelectedWebControl
			this.gbxSelectedWebControl.Controls.Add(this.pnlPropertyGrid);
			this.gbxSelectedWebControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbxSelectedWebControl.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.gbxSelectedWebControl.Location = new System.Drawing.Point(5, 9);
			this.gbxSelectedWebControl.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.gbxSelectedWebControl.Name = "gbxSelectedWebControl";
			this.gbxSelectedWebControl.Padding = new System.Windows.Forms.Padding(0, 3, 4, 3);
			this.gbxSelectedWebControl.Size = new System.Drawing.Size(429, 617);
			this.gbxSelectedWebControl.TabIndex = 0;
			this.gbxSelectedWebControl.TabStop = false;
			this.gbxSelectedWebControl.Text = "Selected Web Control";
			// pnlPropertyGrid
			this.pnlPropertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlPropertyGrid.Controls.Add(this.grdSelectedWebControl);
			this.pnlPropertyGrid.Location = new System.Drawing.Point(6, 23);
			this.pnlPropertyGrid.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.pnlPropertyGrid.Name = "pnlPropertyGrid";
			this.pnlPropertyGrid.Size = new System.Drawing.Size(412, 585);
			this.pnlPropertyGrid.TabIndex = 1;
			// grdSelectedWebControl
			this.grdSelectedWebControl.CanShowVisualStyleGlyphs = false;
			this.grdSelectedWebControl.CommandsBackColor = System.Drawing.SystemColors.Window;
			this.grdSelectedWebControl.CommandsVisibleIfAvailable = false;
			this.grdSelectedWebControl.Cursor = System.Windows.Forms.Cursors.HSplit;
			this.grdSelectedWebControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdSelectedWebControl.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.grdSelectedWebControl.Location = new System.Drawing.Point(0, 0);
			this.grdSelectedWebControl.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.grdSelectedWebControl.Name = "grdSelectedWebControl";
			this.grdSelectedWebControl.Size = new System.Drawing.Size(412, 585);
			this.grdSelectedWebControl.TabIndex = 0;
			// splitter
			this.splitter.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitter.Location = new System.Drawing.Point(427, 0);
			this.splitter.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.splitter.MinExtra = 285;
			this.splitter.MinSize = 100;
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(5, 635);
			this.splitter.TabIndex = 5;
			this.splitter.TabStop = false;
			// WebControlsTab
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.pnlWebControls);
			this.Controls.Add(this.pnlSelectedWebControl);
			this.DoubleBuffered = true;
			this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.Name = "WebControlsTab";
			this.Size = new System.Drawing.Size(875, 635);
			this.pnlWebControls.ResumeLayout(false);
			this.gbxWebControls.ResumeLayout(false);
			this.pnlWebControlsBottom.ResumeLayout(false);
			this.pnlWebControlsBottom.PerformLayout();
			this.pnlBrowsers.ResumeLayout(false);
			this.pnlSelectedWebControl.ResumeLayout(false);
			this.gbxSelectedWebControl.ResumeLayout(false);
			this.pnlPropertyGrid.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion // Component Designer generated code

		/// <summary>
		/// Contstructs the context menu item for subtree copy
		/// </summary>
		private sealed class CopyToClipboardMenuItem : ToolStripMenuItem
		{
			/// <summary>
			/// Two spaces per depth level in the copied text.
			/// </summary>
			private const string INDENT = "  ";
			/// <summary>
			/// The node captured when the menu was built, copied on click.
			/// </summary>
			private readonly TreeNode mNode;

			public CopyToClipboardMenuItem(TreeNode node) : base("Copy Subtree")
			{
				mNode = node;
			}

			protected override void OnClick(EventArgs e)
			{
				CopySubTree(mNode);
				// The base call still raises Click after the copy.
				base.OnClick(e);
			}

			/// <summary>
			/// Copy the specifed tree node and it's descendants to the clipboard
			/// </summary>
			private static void CopySubTree(TreeNode node)
			{
				// The text always ends with a newline, so it is never empty.
				Clipboard.SetText(CopySubTreeRecursively(node, 0));
			}

			/// <summary>
			/// Recursively builds the text of the subtree
			/// </summary>
			private static string CopySubTreeRecursively(TreeNode node, int depth)
			{
				// For a root A with child B, which has child C, the result is "A\n  B\n    C\n",
				// using "\n" rather than the platform newline.
				string result = "";
				for (int i = 0; i < depth; i++)
				{
					result += INDENT;
				}

				result += node.Text + "\n";

				foreach (TreeNode subNode in node.Nodes)
				{
					result += CopySubTreeRecursively(subNode, depth + 1);
				}

				return result;
			}
		}

		private sealed class CreateControlMenuItem : ToolStripMenuItem
		{
			private InterrogationTargetDesigner mWindowDesigner;

			public CreateControlMenuItem(InterrogationTargetDesigner designer) : base("Create Control")
			{
				mWindowDesigner = designer;
			}

			protected override void OnClick(EventArgs e)
			{
				// Passes creation to the target's designer; base.OnClick then raises Click.
				mWindowDesigner.InvokeCreateControl();
				base.OnClick(e);
			}
		}

		#endregion // Cleanup
	}
}
