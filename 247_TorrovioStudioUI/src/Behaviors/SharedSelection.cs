/*
 * Keeps at most one selected item across a set of controls. Every control with Enabled set joins
 * one static list while it is loaded. A selection in one of them clears IsSelected on the
 * ModelBindableBase item selected in each other list member. Enabling only hooks Loaded and
 * Unloaded; the control joins the list on load, subscribes to a selection signal suited to its
 * type, and leaves the list on unload. Because the list is static, all enabled controls in all
 * windows form a single group.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Studio.UI.Behaviors
{
    /// <summary>
    /// When this behavior is applied to several controls (like list boxes or tree views), selecting an item in one of them
    /// deselects the item currently selected in each of the other controls.
    /// </summary>
    public static class SharedSelection
    {
        #region fields

        /// <summary>
        /// Holds only loaded controls; the Contains checks keep each control in it once and each
        /// selection handler subscribed once.
        /// </summary>
        private static List<Control> mSelectors = new List<Control>();

        #endregion

        #region Dependency Properties

        /// <summary>IsEnabled Dependency Property</summary>
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(SharedSelection),
                new PropertyMetadata(false, EnabledPropertyChanged));

        /// <summary>
        /// Gets whether shared selection is enabled.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>Returns true if shared selection is enabled.</returns>
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(Selector))]
        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        /// <summary>
        /// Sets whether shared selection is enabled.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="value">set to true for active selection.</param>
        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        /// <summary>
        /// Setting Enabled back to false does nothing here; the control stays registered until it
        /// unloads.
        /// </summary>
        private static void EnabledPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                if (obj is Control selector &&
                    !mSelectors.Contains(selector))
                {
                    selector.Loaded += OnControlLoaded;
                    selector.Unloaded += OnControlUnloaded;
                }
            }
        }

        private static void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is Control selector &&
                !mSelectors.Contains(selector))
            {
                mSelectors.Add(selector);
                // TreeView is tested first because it is not a Selector and reports selection
                // through SelectedItemChanged; any other Control falls back to a left mouse button
                // release.
                if (selector is TreeView treeView)
                {
                    treeView.SelectedItemChanged += Control_SelectedItemChanged;
                }
                else if (selector is Selector cSelector)
                {
                    cSelector.SelectionChanged += Control_SelectionChanged;
                }
                else
                {
                    selector.PreviewMouseLeftButtonUp += Control_MouseLeftButtonUp;
                }
            }
        }

        private static void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is Control selector && mSelectors.Contains(selector))
            {
                if (selector is TreeView treeView)
                {
                    treeView.SelectedItemChanged -= Control_SelectedItemChanged;
                }
                else if (selector is Selector cSelector)
                {
                    cSelector.SelectionChanged -= Control_SelectionChanged;
                }
                else
                {
                    selector.PreviewMouseLeftButtonUp -= Control_MouseLeftButtonUp;
                }

                // Removed only after unsubscribing, so an unloaded control neither reacts to nor
                // is touched by later synchronisation; loading again repeats the registration.
                mSelectors.Remove(selector);
            }
        }

        private static void Control_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (sender is TreeView source)
            {
                if (source.SelectedItem != null)
                {
                    SynchronizeSelection(source);
                }
            }
        }

        private static void Control_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is Selector source)
            {
                // A change that leaves nothing selected is ignored, so clearing a selection never
                // starts another round of deselection.
                if (source.SelectedItem != null)
                {
                    SynchronizeSelection(source);
                }
            }
        }

        private static void Control_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Control source)
            {
                // Every left button release synchronises, whether or not the click changed
                // anything.
                SynchronizeSelection(source);
            }
        }

        private static void SynchronizeSelection(Control control)
        {
            // this event fires for each selector that is synchronized, so we need to deselect
            // all items in the selector that is NOT the selector firing the synchronized event
            foreach (var selector in mSelectors.Where(s => s != control))
            {
                if (selector is Selector cSelector)
                {
                    // Example: list A and tree B are registered and the user picks an item in A; A
                    // raises SelectionChanged, and the item selected in B gets IsSelected false. A
                    // Selector's selected item must be a ModelBindableBase or this cast throws,
                    // while a TreeView item of another type is skipped.
                    var item = (ModelBindableBase)cSelector.SelectedItem;
                    if (item != null)
                    {
                        item.IsSelected = false;
                    }
                }
                else if (selector is TreeView treeView && treeView.SelectedItem is ModelBindableBase treeItem)
                {
                    // Controls registered through the mouse fallback match neither branch, so they
                    // trigger deselection elsewhere but are never deselected themselves.
                    treeItem.IsSelected = false;
                }
            }
        }

        #endregion
    }
}
