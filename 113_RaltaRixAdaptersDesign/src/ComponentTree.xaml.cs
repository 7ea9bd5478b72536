/*
 * Hosts a component hierarchy in a WPF TreeView inside a drop-down popup, with a text box above it
 * that shows and renames the selected component. A dictionary maps each component to its tree
 * item, and every add or remove path goes through AddTreeEntry and DeleteAllChildren so the map
 * and the visual tree stay in step. Incremental updates rebuild one parent's child list and then
 * choose which item to select, or, while rendering is suspended, save that choice until
 * ResumeRendering. Rename edits are checked in ValidateText, which runs when the text box or the
 * host form loses focus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using System.Linq;

namespace RaltaRix.Adapters.Design
{
	/// <summary>
	/// Interaction logic for ComponentTree.xaml
	/// </summary>
	public partial class ComponentTree : UserControl, IDisposable
	{
		/// <summary>
		/// One tree item per component; entries are added only when an item is attached to a parent
		/// and removed when its item is deleted, and the map is set to null by Dispose.
		/// </summary>
		private Dictionary<IComponent, ComponentTreeItem> mItemsByComponent;
		/// <summary>
		/// Reset by ClearTree and set the first time PopMenu opens the popup.
		/// </summary>
		private bool mMatchedControlsUpdated;
		/// <summary>
		/// Re-entry guard, because ValidateText shows message boxes, which can move focus or
		/// deactivate the form and so raise the handlers that call it again.
		/// </summary>
		private bool mValidating;
		private InterrogationForm mForm;
		/// <summary>
		/// Component selected when the drop-down was opened; CancelSelection restores it, and a
		/// mouse-up on the tree compares against it.
		/// </summary>
		private IComponent mSavedSelectedItem;
		private bool mSuppressRendering;
		/// <summary>
		/// Item that UpdateChildren chose to select while rendering was suspended; ResumeRendering
		/// selects it.
		/// </summary>
		private ComponentTreeItem mLastUpdatedItem;

		/// <summary>
		/// Forwards subscriptions straight to the inner TreeView, so handlers receive that control
		/// as the sender.
		/// </summary>
		public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged
		{
			add { treeViewMain.SelectedItemChanged += value; }
			remove { treeViewMain.SelectedItemChanged -= value; }
		}

		#region Properties

		/// <summary>
		/// Hidden rather than Collapsed keeps the header icon's layout space when the icon is not
		/// shown.
		/// </summary>
		public bool IsSelectedItemMatched
		{
			get { return imgMatch.Visibility == Visibility.Visible; }
			set { imgMatch.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
		}

		public bool IsSelectedItemClone
		{
			get { return imgClone.Visibility == Visibility.Visible; }
			set { imgClone.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
		}

		public bool IsSelectedItemCloneFilled
		{
			get { return imgCloneFilled.Visibility == Visibility.Visible; }
			set { imgCloneFilled.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
		}

		public TextBox SelectionTextBox
		{
			get { return txtSelection; }
		}

		public ComponentTreeItem SelectedItem
		{
			get { return treeViewMain.SelectedItem as ComponentTreeItem; }
		}

		public Popup PopDropDown
		{
			get { return popDropDown; }
		}

		public Button BtnDropdown
		{
			get { return btnDropDown; }
		}
		#endregion

		/// <summary>
		/// Creates a new instance of ComponentTree.
		/// </summary>
		public ComponentTree()
		{
			InitializeComponent();

			mItemsByComponent = new Dictionary<IComponent, ComponentTreeItem>();
			txtSelection.LostFocus += new RoutedEventHandler(TxtSelection_LostFocus);
			txtSelection.KeyDown += new KeyEventHandler(TxtSelection_KeyDown);
		}

		/// <summary>
		/// Initializes the tree, building it from the specified component.
		/// </summary>
		public void InitializeTree(IComponent rootComponent, InterrogationForm form, System.IServiceProvider serviceProvider)
		{
			// Subscribes to the form's focus events so that a pending rename is checked when the
			// user clicks elsewhere; selecting the first root afterwards raises the selection
			// handler, which fills the text box.
			mForm = form;
			mForm.Deactivated += new EventHandler(MForm_Deactivated);
			mForm.MouseDown += new MouseButtonEventHandler(MForm_MouseDown);
			ClearTree();
			BuildTree(rootComponent, treeViewMain);

			if (treeViewMain.Items.Count == 0)
				return;

			ComponentTreeItem item = treeViewMain.Items[0] as ComponentTreeItem;
			item.IsSelected = true;
		}

		/// <summary>
		/// Selects the specified component in the tree.
		/// </summary>
		/// <param name="component">Component to select.</param>
		public void SelectComponent(IComponent component)
		{
			if (!ContainsComponent(component))
				return;

			ComponentTreeItem item = mItemsByComponent[component];
			if (item == null)
				return;

			// Refreshed before selecting so the selection handler copies up-to-date match
			// visibility into the header icons.
			item.RefreshMatchedImageVisibility();
			EnsureVisible(item);
			item.IsSelected = true;
		}

		public void RefreshMatchedImages()
		{
			// Refreshes every item in the map, including items not currently visible.
			foreach (KeyValuePair<IComponent, ComponentTreeItem> kvp in mItemsByComponent)
			{
				kvp.Value.RefreshMatchedImageVisibility();
			}

			// We need to update imgMatch for the selected item specifically
			SelectedItem?.RefreshMatchedImageVisibility();
		}

		/// <summary>
		/// Returns true if the tree contains the specified component.
		/// </summary>
		public bool ContainsComponent(IComponent component)
		{
			return mItemsByComponent.ContainsKey(component);
		}

		/// <summary>
		/// Rebuilds the parent's child list with the component left out, so its item is removed
		/// even while the parent's Controls still lists it; roots, which have no tree-item parent,
		/// are left alone.
		/// </summary>
		public void RemoveComponent(IComponent component)
		{
			if (!ContainsComponent(component))
				return;

			ComponentTreeItem item = mItemsByComponent[component];
			ComponentTreeItem parent = item.Parent as ComponentTreeItem;

			if (parent == null)
				return;

			IComponent parentComponent = parent.Component;

			if (parentComponent == null)
				return;

			SuspendRendering();
			UpdateComponentTree(parentComponent, component);
			ResumeRendering();
		}

		/// <summary>
		/// Updates the component tree with information about the specified component.
		/// </summary>
		public void UpdateComponentTree(IComponent component, IComponent deletedComponent = null)
		{
			// Only adapters and ControlBase instances have child lists; any other component is
			// ignored.
			if (component == null)
				throw new ArgumentNullException("component");

			IEnumerable children;

			Adapter adapter = component as Adapter;

			if (adapter != null)
			{
				children = adapter.Controls;
			}
			else
			{
				ControlBase controlBase = component as ControlBase;

				if (controlBase == null)
					return;

				children = controlBase.Controls;
			}

			// The deleted component is excluded by reference, not by name.
			IEnumerable<IComponent> cbcChildren = (from item in children.Cast<IComponent>() where item != deletedComponent select item);
			UpdateChildren(component, cbcChildren);
		}


		public void UpdateComponentName(IComponent component)
		{
			if (!ContainsComponent(component))
				return;

			ComponentTreeItem item = mItemsByComponent[component];
			// Requires a sited component; the header text box is updated only when this item is
			// the selection.
			item.ComponentName = component.Site.Name;

			if (treeViewMain.SelectedItem == item)
				txtSelection.Text = item.ComponentName;
		}

		/// <summary>
		/// The control must also be an IComponent for the map lookup.
		/// </summary>
		public void UpdateCloneImage(ICloneableControl control)
		{
			if (!mItemsByComponent.ContainsKey((IComponent)control))
				return;

			ComponentTreeItem item = mItemsByComponent[(IComponent)control];
			item.UpdateCloneImageVisibility();

			if (SelectedItem != item)
				return;

			// Copies the item's new icon states into the header, which mirrors only the selected
			// item.
			imgMatch.Visibility = item.ImageMatchVisibility;
			imgClone.Visibility = item.ImageCloneVisibility;
			imgCloneFilled.Visibility = item.ImageCloneFilledVisibility;
		}

		/// <summary>
		/// Picks the item to fall back to after a removal: the next sibling, otherwise the previous
		/// one, otherwise the parent. For siblings A, B, C, item C gives B; an only child gives its
		/// parent; a root gives null.
		/// </summary>
		public ComponentTreeItem GetNextItem(ComponentTreeItem item)
		{
			ComponentTreeItem parent = item?.Parent as ComponentTreeItem;

			if (parent == null)
				return null;

			int index = parent.Items.IndexOf(item);

			if (index + 1 < parent.Items.Count)
				return parent.Items[index + 1] as ComponentTreeItem;

			if (index - 1 >= 0)
				return parent.Items[index - 1] as ComponentTreeItem;

			return parent;
		}

		public void CancelSelection()
		{
			if (mSavedSelectedItem != null)
				SelectComponent(mSavedSelectedItem);
			// Closed even when nothing was saved, so Escape always dismisses the drop-down.
			popDropDown.IsOpen = false;
		}

		public void SuspendRendering()
		{
			mSuppressRendering = true;
		}

		/// <summary>
		/// Does nothing unless SuspendRendering was called, so unpaired calls are harmless.
		/// </summary>
		public void ResumeRendering()
		{
			if (!mSuppressRendering)
				return;

			mSuppressRendering = false;

			// Expands every generated container before reselecting, so the saved item is visible.
			ExpandAllAndSelectLast(treeViewMain);

			if (mLastUpdatedItem != null)
				mLastUpdatedItem.IsSelected = true;
		}

		/// <summary>
		/// Deletes items through DeleteAllChildren so each one is disposed, then detaches from the
		/// text box and form.
		/// </summary>
		public void Dispose()
		{
			DeleteAllChildren(treeViewMain);
			if (mItemsByComponent != null)
			{
				mItemsByComponent.Clear();
				mItemsByComponent = null;
			}

			if (txtSelection != null)
			{
				txtSelection.LostFocus -= new RoutedEventHandler(TxtSelection_LostFocus);
				txtSelection.KeyDown -= new KeyEventHandler(TxtSelection_KeyDown);
				txtSelection.Text = String.Empty;
				txtSelection = null;
			}

			if (mForm != null)
			{
				mForm.Deactivated -= new EventHandler(MForm_Deactivated);
				mForm.MouseDown -= new MouseButtonEventHandler(MForm_MouseDown);
				mForm = null;
			}
		}

		#region Private Methods

		/// <summary>
		/// Reconciles a parent's items with its current children. The parent must already be in the
		/// map. Current children, minus ITargetFactory ones, go into a set; existing items whose
		/// component is still in the set are kept and removed from the set, so the set ends up
		/// holding only new components; the rest are deleted. Items whose component is not a
		/// ControlBase are always kept.
		/// </summary>
		private void UpdateChildren(IComponent parent, IEnumerable childList)
		{
			HashSet<IComponent> newChildSet = new HashSet<IComponent>();
			ComponentTreeItem existingTreeEntry,
				parentTreeEntry = mItemsByComponent[parent];

			foreach (IComponent childComponent in childList)
			{
				if (childComponent is ITargetFactory)
					continue;

				newChildSet.Add(childComponent);
			}

			existingTreeEntry = null;

			// Runs backwards so RemoveAt does not shift the indices still to be visited.
			for (int i = parentTreeEntry.Items.Count - 1; i >= 0; i--)
			{
				ComponentTreeItem componentTreeItem = parentTreeEntry.Items[i] as ComponentTreeItem;
				if (componentTreeItem == null)
					continue;

				ControlBase item = componentTreeItem.Component as ControlBase;

				if (item == null || newChildSet.Remove(item))
					continue;

				// If the removed item was selected, it is deselected and a replacement is chosen.
				// Because the loop runs backwards, the item now at i + 1 is a survivor. If i - 1
				// is removed later, this same check picks a new replacement.
				if (SelectedItem?.Component == item)
				{
					existingTreeEntry = SelectedItem;
					SelectedItem.IsSelected = false;
				}

				if (existingTreeEntry == componentTreeItem)
					existingTreeEntry = (i + 1 < parentTreeEntry.Items.Count) ? parentTreeEntry.Items[i + 1] as ComponentTreeItem : (i - 1 >= 0) ? parentTreeEntry.Items[i - 1] as ComponentTreeItem : parentTreeEntry;

				DeleteAllChildren(componentTreeItem);
				parentTreeEntry.Items.RemoveAt(i);
			}

			// New Ctrl added
			foreach (IComponent childComponent in newChildSet)
				existingTreeEntry = AddTreeEntry(childComponent, parentTreeEntry);

			if (mSuppressRendering)
			{
				// Save item to be selected when rendering is resumed
				mLastUpdatedItem = existingTreeEntry ?? parentTreeEntry;
				return;
			}

			// Nothing was removed or added and nothing is selected, so the parent is selected.
			if (existingTreeEntry == null && SelectedItem == null)
			{
				SelectComponent(parent);
				return;
			}

			if (existingTreeEntry != null)
				SelectComponent(existingTreeEntry.Component);
		}

		private void ExpandAllAndSelectLast(TreeView treeView)
		{
			foreach (object item in treeView.Items)
			{
				if (treeView.ItemContainerGenerator.ContainerFromItem(item) is ComponentTreeItem childNode)
					ExpandAllRecursive(childNode);
			}
		}

		private void ExpandAllRecursive(ComponentTreeItem item)
		{
			if (item == null) return;

			item.RefreshMatchedImageVisibility();
			item.IsExpanded = true;
			// Forces layout so the children's containers exist; ContainerFromItem returns null for
			// items not yet generated, and those would be skipped.
			item.UpdateLayout();

			foreach (object child in item.Items)
			{
				if (item.ItemContainerGenerator.ContainerFromItem(child) is ComponentTreeItem childNode)
					ExpandAllRecursive(childNode);
			}
		}

		private void ComponentTree_KeyDown(object sender, KeyEventArgs e)
		{
			// Escape restores the saved selection; Enter accepts the current one, closes the popup
			// and refreshes the form.
			if (e.Key == Key.Escape)
			{
				CancelSelection();
				return;
			}

			if (e.Key != Key.Enter)
				return;

			popDropDown.IsOpen = false;
			Keyboard.Focus(txtSelection);

			mForm.RefreshForm();
		}

		private void TxtSelection_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Down)
			{
				mSavedSelectedItem = SelectedItem?.Component;
				popDropDown.IsOpen = true;

				// Marked handled so the text box does not also process Down, and focus moves into
				// the tree for arrow navigation.
				e.Handled = true;
				Keyboard.Focus(SelectedItem);
			}

			if (e.Key == Key.Escape)
			{
				CancelSelection();
			}
		}

		private void ComponentTree_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Clicks that leave the selection where it was when the drop-down opened keep the
			// popup open.
			if (SelectedItem?.Component == mSavedSelectedItem)
				return;

			popDropDown.IsOpen = false;
			mForm.RefreshForm();
		}

		private void ClearTree()
		{
			mMatchedControlsUpdated = false;
			DeleteAllChildren(treeViewMain);
		}

		/// <summary>
		/// Adds the component and, recursively, its children, all expanded; an ITargetFactory and
		/// its whole subtree are skipped.
		/// </summary>
		private void BuildTree(IComponent component, ItemsControl treeItem)
		{
			if (component is ITargetFactory)
				return;

			ComponentTreeItem parentItem = AddTreeEntry(component, treeItem);
			parentItem.IsExpanded = true;

			foreach (IComponent child in HierarchyHelper.GetChildren(component))
				BuildTree(child, parentItem);
		}

		private ComponentTreeItem AddTreeEntry(IComponent component, ItemsControl parentItem)
		{
			bool controlExistsInMap = false;
			// A component already in the map has its old item detached and its subtree deleted
			// first, so the map never holds two items for one component.
			if (mItemsByComponent.ContainsKey(component))
			{
				//clean up the orphan tree node and images
				ComponentTreeItem orphan = mItemsByComponent[component];
				(orphan.Parent as ItemsControl)?.Items.Remove(orphan);
				DeleteAllChildren(orphan);
				//remove indexer from the collection so that we can add it
				mItemsByComponent.Remove(component);
				controlExistsInMap = true;
			}

			ComponentTreeItem item = new ComponentTreeItem(component, this, mForm);
			item.LostFocus += new RoutedEventHandler(ComponentTreeItem_LostFocus);
			if (parentItem != null)
			{
				parentItem.Items.Add(item);
				// Live sorting by ComponentName keeps siblings ordered by name after renames.
				parentItem.Items.SortDescriptions.Add(new SortDescription("ComponentName", ListSortDirection.Ascending));
				parentItem.Items.IsLiveSorting = true;
				// Shouldn't add item->tree node when component wasn't added to tree.
				mItemsByComponent.Add(component, item);
			}

			// A component that was already in the map is reported to the matching service again.
			if (controlExistsInMap &&
				component is IControl control)
			{
				//if it exists in map it means it is already a match rule in the project tree.
				//so, list it as already existing in the matching service
				control.NotifyMatchingService();
			}
			return item;
		}

		private void ComponentTreeItem_LostFocus(object sender, RoutedEventArgs e)
		{
			if (mForm == null)
				return;

			// The popup stays open when focus moves to the drop-down button or to another tree
			// item, as happens during keyboard navigation.
			IInputElement focusedElement = FocusManager.GetFocusedElement(mForm);

			if (focusedElement == btnDropDown)
				return;

			if (focusedElement is ComponentTreeItem)
				return;

			popDropDown.IsOpen = false;
		}

		private void MForm_MouseDown(object sender, MouseButtonEventArgs e)
		{
			ValidateText();
		}

		private void MForm_Deactivated(object sender, EventArgs e)
		{
			ValidateText();
		}

		private void TxtSelection_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Enter)
				return;
			ValidateText();
		}

		private void TxtSelection_LostFocus(object sender, RoutedEventArgs e)
		{
			ValidateText();
		}


		/// <summary>
		/// Accepts the typed name only if it differs from the site name, passes RenameHelper, and
		/// matches no other component in the same container (ignoring case, so Button1 is rejected
		/// if button1 exists). On any rejection, an error is shown and the old name is put back.
		/// </summary>
		private void ValidateText()
		{
			if (mValidating)
				return;

			try
			{
				mValidating = true;

				IComponent item = SelectedItem?.Component;

				if (item == null)
					return;

				if (item.Site == null)
					return;

				if (item.Site.Name == txtSelection.Text)
					return;

				string name = txtSelection.Text;
				string errorMessage;
				if (!RenameHelper.IsValidStudioName(name, out errorMessage))
				{
					MessageBox.Show(errorMessage, "Rename Error", MessageBoxButton.OK, MessageBoxImage.Error);
					txtSelection.Text = item.Site.Name;
					return;
				}

				foreach (IComponent component in item.Site.Container.Components)
				{
					if (component == item)
						continue;
					if (component.Site.Name.EqualsIgnoreCase(txtSelection.Text))
					{
						MessageBox.Show("A component with the name '" + name + "' already exists.", "Torrovio Robot Studio", MessageBoxButton.OK, MessageBoxImage.Error);
						txtSelection.Text = item.Site.Name;
						return;
					}
				}

				item.Site.Name = name;
				SelectedItem.ComponentName = name;
			}
			finally
			{
				// Cleared in finally so early returns and exceptions still allow later validation.
				mValidating = false;
			}
		}

		/// <summary>
		/// Deletes depth-first and backwards; each item is deselected before removal, then its map
		/// entry is dropped and the item is disposed.
		/// </summary>
		private void DeleteAllChildren(ItemsControl control)
		{
			for (int i = control.Items.Count - 1; i >= 0; i--)
			{
				ComponentTreeItem childNode = control.Items[i] as ComponentTreeItem;
				if (childNode != null)
				{
					// Remove all child items
					DeleteAllChildren(childNode);

					if (childNode.IsSelected)
					{
						childNode.IsSelected = false;
					}

					// Remove item from set
					control.Items.RemoveAt(i);
					IComponent component = childNode.Component;
					if (component != null)
						mItemsByComponent.Remove(component);

					childNode.Dispose();
				}
			}
		}

		/// <summary>
		/// Expands the item itself and every ancestor up to the tree root.
		/// </summary>
		private void EnsureVisible(TreeViewItem item)
		{
			if (item == null)
				return;

			item.IsExpanded = true;
			EnsureVisible(item.Parent as TreeViewItem);
		}

		private void BtnDropDown_Click(object sender, RoutedEventArgs e)
		{
			PopMenu();
			mSavedSelectedItem = SelectedItem?.Component;
			// Moves keyboard focus into the tree so arrow keys navigate it at once.
			Keyboard.Focus(SelectedItem);
		}

		private void PopMenu()
		{
			// Toggles the popup; when it opens, the selected item is scrolled into view.
			popDropDown.IsOpen = !popDropDown.IsOpen;
			if (popDropDown.IsOpen)
			{
				SelectedItem?.BringIntoView();

				if (mMatchedControlsUpdated)
					return;

				mMatchedControlsUpdated = true;
			}
		}

		private void TreeViewMain_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			ComponentTreeItem selectedItem = treeViewMain.SelectedItem as ComponentTreeItem;
			// A null selection clears the header image and text.
			if (selectedItem == null)
			{
				imgControl.Source = null;
				txtSelection.Text = string.Empty;
				return;
			}

			txtSelection.Text = selectedItem.ComponentName;

			imgControl.Source = selectedItem.ImageControlSource;
			imgControl.Visibility = Visibility.Visible;
			imgMatch.Visibility = selectedItem.ImageMatchVisibility;
			imgClone.Visibility = selectedItem.ImageCloneVisibility;
			imgCloneFilled.Visibility = selectedItem.ImageCloneFilledVisibility;
		}

		#endregion
	}
}
