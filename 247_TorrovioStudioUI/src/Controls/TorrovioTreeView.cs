/*
 * Extends the WPF TreeView with settings that its TorrovioTreeViewItem containers read from their
 * nearest ancestor tree: an indentation step, a multi-column row layout, and how hidden items are
 * treated. The tree itself only generates those containers. When one of its top-level items is
 * removed, it takes focus and can optionally deselect the current item.
 */
namespace Torrovio.Studio.UI.Controls {
    using System.Collections.Specialized;
    using System.Windows.Controls;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.UI.Behaviors;
    using System.Windows;
    using Torrovio.Core.Shared.Utils;

    public class TorrovioTreeView : TreeView, IRdpSessionAwareControl {
        /// <summary>
        /// Indentation added per nesting level by TorrovioTreeViewItem.CalculateItemMargin;
        /// defaults to 20.
        /// </summary>
        public static readonly DependencyProperty ItemMarginFromParentProperty =
        DependencyProperty.Register("ItemMarginFromParent", typeof(double), typeof(TorrovioTreeView), new PropertyMetadata(20d));

        /// <summary>
        /// When true, items look for PART_RowData inside their ContentPresenter before falling back
        /// to a direct visual child.
        /// </summary>
        public static readonly DependencyProperty IsMultiColumnProperty =
            DependencyProperty.Register("IsMultiColumn", typeof(bool), typeof(TorrovioTreeView), new PropertyMetadata(false));

        /// <summary>
        /// Read by items when IsHidden turns true: Collapse and Disable make the item expand, and
        /// None leaves it unchanged.
        /// </summary>
        public static readonly DependencyProperty ItemHideModeProperty =
            DependencyProperty.Register("ItemHideMode", typeof(ItemHideMode), typeof(TorrovioTreeView), new PropertyMetadata(ItemHideMode.None));

        public static readonly DependencyProperty ClearSelectionOnTopNodeDeletionProperty =
            DependencyProperty.Register("ClearSelectionOnTopNodeDeletion", typeof(bool), typeof(TorrovioTreeView), new PropertyMetadata(false));

        public double ItemMarginFromParent {
            get {
                return (double)this.GetValue(ItemMarginFromParentProperty);
            }

            set {
                this.SetValue(ItemMarginFromParentProperty, value);
            }
        }

        public bool IsMultiColumn {
            get {
                return (bool)this.GetValue(IsMultiColumnProperty);
            }

            set {
                this.SetValue(IsMultiColumnProperty, value);
            }
        }

        public ItemHideMode ItemHideMode {
            get {
                return (ItemHideMode)this.GetValue(ItemHideModeProperty);
            }
            set {
                this.SetValue(ItemHideModeProperty, value);
            }
        }

        public bool ClearSelectionOnTopNodeDeletion {
            get {
                return (bool)this.GetValue(ClearSelectionOnTopNodeDeletionProperty);
            }
            set {
                this.SetValue(ClearSelectionOnTopNodeDeletionProperty, value);
            }
        }

        public TorrovioTreeView() {
            RdpSessionSupport.SetEnabled(this, true);
        }

        protected override DependencyObject GetContainerForItemOverride() {
            return new TorrovioTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item) {
            return item is TorrovioTreeViewItem;
        }

        /// <summary>
        /// Only changes to the tree's own top-level Items arrive here, because nested collections
        /// raise this on their TorrovioTreeViewItem instead.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs args) {
            base.OnItemsChanged(args);
            if (args.Action == NotifyCollectionChangedAction.Remove) {
                // Work item that we were focused on got removed
                Focus();
                if (ClearSelectionOnTopNodeDeletion && SelectedItem != null) {
                    // The tree's generator only knows top-level containers, so a selected nested
                    // item yields null here and stays selected.
                    var selectedItem = (TreeViewItem)ItemContainerGenerator.ContainerFromItem(SelectedItem);
                    if (selectedItem != null) {
                        selectedItem.IsSelected = false;
                    }
                }
            }
        }

        public bool RdpRemoteDisconnect {
            get;
            set;
        }
    }
}
