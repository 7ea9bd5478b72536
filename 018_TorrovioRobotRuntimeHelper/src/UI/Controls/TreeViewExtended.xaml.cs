using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Torrovio.RobotRuntimeHelper.UI.Controls
{
    /// <summary>
    ///  Interaction logic for <see cref="TreeViewExtended"/>.xaml
    /// </summary>
    public partial class TreeViewExtended : UserControl, IDisposable
    {
        #region Internal Events

        /// <summary>
        /// After node selection event.
        /// </summary>
        internal event EventHandler<TreeViewExtendedEventArgs> AfterSelect;

        /// <summary>
        /// Node mouse click event.
        /// </summary>
        internal event EventHandler<TreeViewExtendedEventArgs> NodeMouseClick;

        #endregion Internal Events

        #region Public Properties

        /// <summary>
        /// Gets a collection of nodes.
        /// </summary>
        public ItemCollection Items
        {
            get
            {
                ItemCollection collection = null;
                // Dispatcher.Invoke runs the lambda on the control's UI thread and blocks until it
                // returns, so the local holds the result when it is read. Only the reference
                // crosses threads; reading or changing the returned collection still needs the UI
                // thread.
                Dispatcher.Invoke(new Action(() =>
                {
                    collection = TreeView.Items;
                }));
                return collection;
            }
        }

        /// <summary>
        /// <para>Gets the context menu of the tree view.</para>
        /// <para>If it is <see langword = "null"/> then there is no context menu associated with the tree view.</para>
        /// </summary>
        public ItemCollection ContextMenu
        {
            get
            {
                ItemCollection menu = null;
                Dispatcher.Invoke(new Action(() =>
                {
                    // This is the live item list of the menu the constructor assigns, and callers
                    // add their entries through it.
                    menu = TreeView.ContextMenu.Items;
                }));
                return menu;
            }
        }

        /// <summary>
        /// Gets the currently select node.
        /// </summary>
        public TreeViewItemExtended SelectedItem
        {
            get
            {
                TreeViewItemExtended selectedItem = null;
                Dispatcher.Invoke(new Action(() =>
                {
                    selectedItem = TreeView.SelectedItem as TreeViewItemExtended;
                }));
                return selectedItem;
            }
        }

        /// <summary>
        /// Determine whether the tree view context menu is currently open or not.
        /// </summary>
        public bool IsContextMenuOpen
        {
            get
            {
                bool isOpen = false;
                Dispatcher.Invoke(new Action(() =>
                {
                    // The null check makes reading or setting the state a no-op when no menu is
                    // attached.
                    if (TreeView.ContextMenu != null)
                    {
                        isOpen = TreeView.ContextMenu.IsOpen;
                    }
                }));
                return isOpen;
            }

            set
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (TreeView.ContextMenu != null)
                    {
                        TreeView.ContextMenu.IsOpen = value;
                    }
                }));
            }
        }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// The control starts with an empty menu, so ContextMenu always has an item list to fill.
        /// </summary>
        public TreeViewExtended()
        {
            InitializeComponent();

            // Create an empty context menu
            TreeView.ContextMenu = new ContextMenu();

            // Event handlers
            TreeView.GotFocus += TreeView_GotFocus;
            TreeView.SelectedItemChanged += TreeView_SelectedItemChanged;
            TreeView.MouseLeftButtonDown += TreeView_MouseLeftButtonDown;
            TreeView.MouseRightButtonDown += TreeView_MouseRightButtonDown;
        }

        #endregion Constructors

        #region Private Methods

        private void TreeView_GotFocus(object sender, RoutedEventArgs e)
        {
            // Prohibits the tree view itself from grabbing focus
            e.Handled = true;
        }

        private void ToggleExpandState(ItemsControl control, bool state)
        {
            foreach (var item in control.Items)
            {
                // ContextMenuFromItem's sibling, ContainerFromItem, returns null for items whose
                // container has not been generated, such as children of a collapsed node that was
                // never shown. Those items are skipped.
                TreeViewItem i = (TreeViewItem)control.ItemContainerGenerator.ContainerFromItem(item);

                if (i != null)
                {
                    i.IsExpanded = state;
                    // Forces layout so the children of a node that was just expanded get
                    // containers before the recursion looks them up.
                    i.UpdateLayout();
                    ToggleExpandState(i, state);
                }
            }
        }

        /// <summary>
        /// Depth-first walk over realized containers that matches by Header text, not by node
        /// identity. The walk never stops early, so with duplicate headers the last match visited
        /// wins. The result is kept in mVisualItem until a caller clears it.
        /// </summary>
        private TreeViewItem FindItemsControl(TreeViewItemExtended itemToSearch, ItemsControl control)
        {
            // If current object is not the owner tree view and header match
            if (!(control is TreeView) && itemToSearch.Header == (control.DataContext as TreeViewItemExtended).Header)
            {
                mVisualItem = control as TreeViewItem;
            }

            // Loop through collection
            foreach (var item in control.Items)
            {
                TreeViewItem i = (TreeViewItem)control.ItemContainerGenerator.ContainerFromItem(item);

                if (i != null)
                {
                    FindItemsControl(itemToSearch, i);
                }
            }

            // This returns the field, so a match from an earlier call comes back unless it was
            // reset. Expand and Collapse set it to null afterwards.
            return mVisualItem;
        }

        /// <summary>
        /// Pre-order search over the node model rather than the containers, so collapsed branches
        /// are searched too, and the first header match wins. The tree root itself is never
        /// compared, and top-level items that aren't TreeViewItemExtended are dropped.
        /// </summary>
        private TreeViewItemExtended DoFind(string itemToSearch, object control)
        {
            ObservableCollection<TreeViewItemExtended> collection;

            // Tree view control
            if (control is TreeView)
            {
                // The items are copied into a new collection so the loop doesn't enumerate the
                // live items.
                collection = new ObservableCollection<TreeViewItemExtended>((control as TreeView).Items.OfType<TreeViewItemExtended>().ToList<TreeViewItemExtended>());
            }
            else
            {
                // Current object
                if (itemToSearch == (control as TreeViewItemExtended).Header)
                {
                    return control as TreeViewItemExtended;
                }

                collection = new ObservableCollection<TreeViewItemExtended>((control as TreeViewItemExtended).Items);

                // Has no child
                if (collection.Count == 0)
                {
                    return null;
                }
            }

            // Recursive look up
            foreach (TreeViewItemExtended i in collection)
            {
                if (i != null)
                {
                    TreeViewItemExtended f = DoFind(itemToSearch, i);

                    if (f != null)
                    {
                        return f;
                    }
                }
            }

            return null;
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewExtendedEventArgs ev = new TreeViewExtendedEventArgs();
            // Node is null when the selection is cleared or when the selected item isn't a
            // TreeViewItemExtended.
            ev.Node = TreeView.SelectedItem as TreeViewItemExtended;

            AfterSelect?.Invoke(this, ev);
        }

        private void TreeView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewExtendedEventArgs ev = new TreeViewExtendedEventArgs();
            ev.Button = MouseButton.Left;
            // Node is whatever is selected when the press arrives, not the result of a hit test,
            // so it can differ from the node under the pointer.
            ev.Node = TreeView.SelectedItem as TreeViewItemExtended;

            NodeMouseClick?.Invoke(this, ev);
        }

        private void TreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewExtendedEventArgs ev = new TreeViewExtendedEventArgs();
            ev.Button = MouseButton.Right;
            ev.Node = TreeView.SelectedItem as TreeViewItemExtended;

            NodeMouseClick?.Invoke(this, ev);
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Search a node based on the given <paramref name="header"/>.
        /// </summary>
        /// <param name="header">Header of the node to look for.</param>
        public TreeViewItemExtended Find(string header)
        {
            TreeViewItemExtended item = null;
            Dispatcher.Invoke(new Action(() =>
            {
                item = DoFind(header, TreeView);
            }));

            return item;
        }

        /// <summary>
        /// Refreahes the tree view.
        /// </summary>
        public void Refresh()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                TreeView.UpdateLayout();
            }));
        }

        /// <summary>
        /// Forces focus to the given node.
        /// </summary>
        /// <param name="node">Node to focus.</param>
        public void Focus(TreeViewItemExtended node)
        {
            if (node == null)
            {
                return;
            }

            Dispatcher.Invoke(new Action(() =>
            {
                // Only top-level nodes and their direct children can be focused. The parent's
                // container is looked up in the tree's own generator, which holds only top-level
                // containers, so deeper nodes find none and nothing happens.
                TreeViewItemExtended parentNode = node.Parent;
                TreeViewItem nodeParent = null;
                TreeViewItem treenode = null;

                if (parentNode == null)
                {
                    treenode = TreeView.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem;
                    treenode?.Focus();
                }
                else
                {
                    nodeParent = TreeView.ItemContainerGenerator.ContainerFromItem(parentNode) as TreeViewItem;

                    if (nodeParent == null)
                    {
                        return;
                    }

                    // Lays out the parent so the containers of its children exist before the
                    // lookup.
                    nodeParent.UpdateLayout();
                    treenode = nodeParent.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem;

                    if (treenode != null)
                    {
                        treenode.Focus();
                    }
                }
            }));
        }

        /// <summary>
        /// Expand all the nodes.
        /// </summary>
        public void ExpandAll()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                ToggleExpandState(TreeView, true);
            }));
        }

        /// <summary>
        /// Collapse all the nodes.
        /// </summary>
        public void CollapseAll()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                ToggleExpandState(TreeView, false);
            }));
        }

        /// <summary>
        /// Expand the given node and all the child nodes thereunder.
        /// </summary>
        /// <param name="node">Node to expand.</param>
        public void Expand(TreeViewItemExtended node)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Find the UI control
                TreeViewItem item = FindItemsControl(node, TreeView);
                if (item != null)
                {
                    item.IsExpanded = true;
                    item.UpdateLayout();
                    ToggleExpandState(item, true);
                }
                // Clears the search result so the next FindItemsControl call can't return this
                // node.
                mVisualItem = null;
            }));
        }

        /// <summary>
        /// Collapse the given node and all the child nodes thereunder.
        /// </summary>
        /// <param name="node">Node to collpase.</param>
        public void Collapse(TreeViewItemExtended node)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Find the UI control
                TreeViewItem item = FindItemsControl(node, TreeView);
                if (item != null)
                {
                    item.IsExpanded = false;
                    item.UpdateLayout();
                    ToggleExpandState(item, false);
                }
                mVisualItem = null;
            }));
        }

        #endregion Public Methods

        #region Disposable

        /// <summary>
        /// Must run on the UI thread, because Items is enumerated and cleared directly without the
        /// dispatcher. A second call returns at once.
        /// </summary>
        public void Dispose()
        {
            if (mIsDisposed)
            {
                return;
            }

            // NodeMouseClick events
            if (NodeMouseClick != null)
            {
                // Removing each delegate of the invocation list leaves no subscriber, so listeners
                // are no longer referenced by this control.
                foreach (Delegate d in NodeMouseClick.GetInvocationList())
                {
                    NodeMouseClick -= (EventHandler<TreeViewExtendedEventArgs>)d;
                }
            }

            // AfterSelect events
            if (AfterSelect != null)
            {
                foreach (Delegate d in AfterSelect.GetInvocationList())
                {
                    AfterSelect -= (EventHandler<TreeViewExtendedEventArgs>)d;
                }
            }

            // Event handlers
            TreeView.SelectedItemChanged -= TreeView_SelectedItemChanged;
            TreeView.MouseLeftButtonDown -= TreeView_MouseLeftButtonDown;
            TreeView.MouseRightButtonDown -= TreeView_MouseRightButtonDown;

            // Child items
            foreach (object o in Items)
            {
                // TreeViewItemExtended.Dispose disposes its nodes recursively; items of other
                // types are skipped.
                IDisposable d = o as IDisposable;
                d?.Dispose();
            }

            Items.Clear();
            Tag = null;
            mIsDisposed = true;
        }

        #endregion Disposable

        #region Private Variables

        private TreeViewItem mVisualItem;
        private bool mIsDisposed;

        #endregion Private Variables
    }

    /// <summary>
    /// View model for one node. Parent is set by the owning node when this node is added to its
    /// Items, and Find searches this node and its subtree by Header.
    /// </summary>
    public class TreeViewItemExtended : IDisposable, INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets a value indiciating if the current node is a matched node.
        /// </summary>
        public bool IsMatched
        {
            get
            {
                return mIsMatched;
            }

            set
            {
                // Only the two derived visibility properties are announced; no notification is
                // raised under the name IsMatched.
                mIsMatched = value;
                OnPropertyRaised("MatchVisibility");
                OnPropertyRaised("NoMatchVisibility");
            }
        }

        /// <summary>
        /// Gets visibility of match imaage.
        /// </summary>
        public Visibility MatchVisibility
        {
            get
            {
                if (!IsMatched)
                {
                    // Hidden, unlike Collapsed, keeps the image's layout space, so toggling the
                    // match icon doesn't shift the text.
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets visibility of nomatch imaage.
        /// </summary>
        public Visibility NoMatchVisibility
        {
            get
            {
                if (!IsMatched)
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the node is in expanded state or not.
        /// </summary>
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Gets or sets an image of the node.
        /// </summary>
        public BitmapImage Image
        {
            get
            {
                return mImage;
            }

            set
            {
                mImage = value;
                OnPropertyRaised("Image");
            }
        }

        /// <summary>
        /// Gets or sets header text of the node.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Gets size of the text in node.
        /// </summary>
        public double TextSize
        {
            get
            {
                return mSize;
            }
        }

        /// <summary>
        /// Gets margin of the text in node.
        /// </summary>
        public Thickness Margin
        {
            get
            {
                // Text sits 3 units to the right of an image, and flush left when there is none.
                if (mImage == null)
                {
                    return new Thickness(0, 0, 0, 0);
                }

                return new Thickness(3.0, 0.0, 0.0, 0.0);
            }
        }

        /// <summary>
        /// Gets or sets weight of the font.
        /// </summary>
        public FontWeight FontWeight { get; set; }

        /// <summary>
        /// Gets size of the image in node.
        /// </summary>
        public virtual double ImageSize
        {
            get
            {
                // With the default size: 12 + 2 = 14 with an image and 0 without, so the image box
                // tracks the text size.
                if (mImage == null)
                {
                    return 0;
                }

                return mSize + 2;
            }
        }

        /// <summary>
        /// Gets or sets the Text color.
        /// </summary>
        public Brush Foreground { get; set; } = new SolidColorBrush(System.Windows.Media.Colors.Black);

        /// <summary>
        /// Gets collection of child nodes.
        /// </summary>
        public ObservableCollection<TreeViewItemExtended> Items { get; set; } = new ObservableCollection<TreeViewItemExtended>();

        /// <summary>
        /// Gets or sets the name of the node.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the tag of the node.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Gets TreeViewItemExtended as the parent item.
        /// </summary>
        public TreeViewItemExtended Parent { get; set; }

        #endregion Public Properties

        #region Public Events

        /// <summary>
        /// Property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Public Events

        #region Protected Methods

        protected void OnPropertyRaised(string propertyname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }

        #endregion Protected Methods

        #region Constructors

        public TreeViewItemExtended()
        {
            Items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>
        /// Initialize a new instance of Node class with a given header text.
        /// </summary>
        /// <param name="header">Header to be added.</param>
        public TreeViewItemExtended(string header)
            : this()
        {
            Header = header;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Searches for the given header in the child nodes collection.
        /// </summary>
        /// <param name="header">Header to search for.</param>
        /// <returns>Returns a Node instance if found, null otherwise.</returns>
        public TreeViewItemExtended Find(string header)
        {
            return DoFind(header, this);
        }

        /// <summary>
        /// Parent is set only on Add. A removed node keeps its old Parent, and Replace or Reset
        /// don't assign it.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (TreeViewItemExtended node in e.NewItems)
                {
                    node.Parent = this;
                }
            }
        }

        public virtual void Dispose()
        {
            // The handler is unhooked first, so clearing below runs no parent assignment. The
            // whole subtree is disposed depth-first.
            Items.CollectionChanged -= Items_CollectionChanged;

            foreach (TreeViewItemExtended node in Items)
            {
                node.Dispose();
            }

            Items.Clear();
            Tag = null;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// This node is compared before its children, so Find returns the node itself when its own
        /// Header matches, and the first pre-order match wins. String equality here is ordinal and
        /// case-sensitive.
        /// </summary>
        private TreeViewItemExtended DoFind(string itemToSearch, TreeViewItemExtended control)
        {
            // Current object
            if (itemToSearch == control.Header)
            {
                return control;
            }

            ObservableCollection<TreeViewItemExtended> collection = new ObservableCollection<TreeViewItemExtended>(control.Items);

            // Has no child
            if (collection.Count == 0)
            {
                return null;
            }

            // Recursive look up
            foreach (TreeViewItemExtended i in collection)
            {
                if (i != null)
                {
                    TreeViewItemExtended f = DoFind(itemToSearch, i);
                    if (f != null)
                    {
                        return f;
                    }
                }
            }

            return null;
        }
        #endregion Private Methods

        #region Private Variables

        private BitmapImage mImage;
        private bool mIsMatched;
        /// <summary>
        /// Stored as the double 12.0. It is protected so derived nodes can change the text and
        /// image size together.
        /// </summary>
        protected double mSize = 12f;

        #endregion Private Variables
    }

    /// <summary>
    ///  Event Arguments of <see cref="TreeViewExtended"/>.
    /// </summary>
    internal class TreeViewExtendedEventArgs : EventArgs
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets mouse button associated with the node.
        /// </summary>
        internal MouseButton Button
        {
            // Never set for AfterSelect, so there it reads MouseButton.Left, the enum's zero
            // value.
            get; set;
        }

        /// <summary>
        /// Gets or sets the associated node.
        /// </summary>
        internal TreeViewItemExtended Node
        {
            get; set;
        }

        #endregion Public Properties
    }
}
