/*
 * Tree item container that manages its expander glyph and auto-expansion as children come and go,
 * indents its row data by the sum of its ancestors' indents, and reacts to being hidden. Its
 * settings come from the nearest TorrovioTreeView ancestor: ItemMarginFromParent and IsMultiColumn
 * drive indentation, and ItemHideMode drives the hidden handling. Indentation is applied in
 * OnApplyTemplate, so each item reads the margins its ancestors have already set. Nested
 * containers are again TorrovioTreeViewItem, so every level follows the same rules.
 */
using System.Windows.Controls;
using System.Collections.Specialized;
using Torrovio.Core.Shared.ViewModels;
using System.Windows;
using Torrovio.Core.UI.Utils;
using Torrovio.Core.UI.Extensions;

namespace Torrovio.Studio.UI.Controls {

    public class TorrovioTreeViewItem : TreeViewItem {
        public static readonly DependencyProperty IsHiddenProperty =
        DependencyProperty.Register("IsHidden", typeof(bool), typeof(TorrovioTreeViewItem), new PropertyMetadata(false, OnIsHiddenPropertyChanged));

        /// <summary>
        /// No default metadata is given, so the value starts at the type default, false.
        /// </summary>
        public static readonly DependencyProperty ContainsHiddenChildrenProperty =
        DependencyProperty.Register("ContainsHiddenChildren", typeof(bool), typeof(TorrovioTreeViewItem), null);

        /// <summary>
        /// When false, hiding an item only expands it and ignores the tree's ItemHideMode.
        /// </summary>
        public static readonly DependencyProperty ShouldProcessHiddenStateProperty =
        DependencyProperty.Register("ShouldProcessHiddenState", typeof(bool), typeof(TorrovioTreeViewItem), new PropertyMetadata(true));

        public bool IsHidden {
            get {
                return (bool)this.GetValue(IsHiddenProperty);
            }

            set {
                this.SetValue(IsHiddenProperty, value);
            }
        }

        public bool ContainsHiddenChildren {
            get {
                return (bool)this.GetValue(ContainsHiddenChildrenProperty);
            }
            set {
                this.SetValue(ContainsHiddenChildrenProperty, value);
            }
        }

        public bool ShouldProcessHiddenState {
            get {
                return (bool)GetValue(ShouldProcessHiddenStateProperty);
            }

            set {
                SetValue(ShouldProcessHiddenStateProperty, value);
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs args) {
            // Applies the template first so the expander parts that UIHelper toggles exist before
            // any child change is handled.
            ApplyTemplate();
            // This data context belongs to this item, the parent of the children that changed.
            // With no ModelBindableBase it counts as auto-expandable on Add.
            ModelBindableBase parent = this.DataContext as ModelBindableBase;
            var parentItemsControl = ItemsControlFromItemContainer(this);
            switch (args.Action) {
                case NotifyCollectionChangedAction.Add:
                    UIHelper.ToggleExpanderImage(this, Visibility.Visible);

                    if (parent is null || parent.IsAutoExpandable) {
                        this.IsExpanded = true;
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Collapses only once the last child is gone and the model opts out of
                    // auto-expansion.
                    if (!this.HasItems && parent is not null && !parent.IsAutoExpandable) {
                        this.IsExpanded = false;
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    // On reset, checks the containing items control rather than this item, and
                    // hides that container's expander when it has no items.
                    if (parentItemsControl?.Items.Count == 0) {
                        UIHelper.ToggleExpanderImage(parentItemsControl as TreeViewItem, Visibility.Hidden);
                    }

                    break;
                default:
                    break;
            }

            // Runs after every action and sets this item's expander from HasVisibleItems, so it
            // overrides the Visible set in the Add case when no child is visible.
            UIHelper.ToggleExpanderImage(this, this.HasVisibleItems() ? Visibility.Visible : Visibility.Hidden);
            UIHelper.HideExpanderIfLeafNodesAreEmpty(parentItemsControl);

            base.OnItemsChanged(args);
        }

        protected override DependencyObject GetContainerForItemOverride() {
            return new TorrovioTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item) {
            return item is TorrovioTreeViewItem;
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            SetItemMargin();
        }

        protected override void OnSelected(RoutedEventArgs e) {
            base.OnSelected(e);
            this.BringIntoView();
        }

        private void SetItemMargin() {
            // Returns without setting a margin when no TorrovioTreeView ancestor is found.
            if (UIHelper.FindParent<TorrovioTreeView>(this) is not TorrovioTreeView treeView) {
                return;
            }

            FrameworkElement element = null;
            if (treeView.IsMultiColumn) {

                var contentPresenter = UIHelper.FindVisualChild<ContentPresenter>(this);
                contentPresenter.ApplyTemplate();
                element = UIHelper.FindElement(contentPresenter, "PART_RowData");

            }

            //if the row data (image, label, combobox are not wrapped inside content presenter.)
            element ??= UIHelper.FindVisualChild<FrameworkElement>(this, "PART_RowData");

            if (element is not null) {
                element.Margin = new Thickness(CalculateItemMargin(treeView), 0, 0, 0);
            }
        }

        /// <summary>
        /// Top-level items, whose items control is the tree itself, get 0. Deeper items sum the
        /// left margin of each ancestor's PART_RowData up through Parent and then add
        /// ItemMarginFromParent. With the default 20, a child of a top-level item gets 0 + 20 = 20,
        /// and its own child gets 20 + 0 + 20 = 40.
        /// </summary>
        private double CalculateItemMargin(TorrovioTreeView treeView) {
            var parent = ItemsControlFromItemContainer(this);
            double itemMargin = 0;
            if (parent is not TreeViewItem parentTreeViewItem) {
                return itemMargin;
            }

            do {
                FrameworkElement element = null;
                if (treeView.IsMultiColumn) {
                    var contentPresenter = UIHelper.FindVisualChild<ContentPresenter>(parentTreeViewItem);
                    element = UIHelper.FindElement(contentPresenter, "PART_RowData");
                }

                //if the row data (image, label, combobox are not wrapped inside content presenter.)
                element ??= UIHelper.FindVisualChild<FrameworkElement>(parentTreeViewItem, "PART_RowData");

                if (element is not null) {
                    itemMargin += element.Margin.Left;
                }

                parentTreeViewItem = parentTreeViewItem.Parent as TreeViewItem;
            } while (parentTreeViewItem is not null);

            if (itemMargin == 0) {
                itemMargin = treeView.ItemMarginFromParent;
            } else {
                itemMargin += treeView.ItemMarginFromParent;
            }

            return itemMargin;
        }

        private static void OnIsHiddenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // Acts only when IsHidden becomes true; clearing it changes nothing here.
            if (d is TorrovioTreeViewItem torrovioTreeViewItem && torrovioTreeViewItem.IsHidden) {
                if (!torrovioTreeViewItem.ShouldProcessHiddenState) {
                    torrovioTreeViewItem.IsExpanded = true;
                    return;
                }

                if (UIHelper.FindParent<TorrovioTreeView>(torrovioTreeViewItem) is TorrovioTreeView treeView) {
                    // None and any other mode leave IsExpanded as it is.
                    switch (treeView.ItemHideMode) {
                        case ItemHideMode.Collapse:
                        case ItemHideMode.Disable:
                            torrovioTreeViewItem.IsExpanded = true;
                            break;
                    }
                }
            }
        }
    }
}
