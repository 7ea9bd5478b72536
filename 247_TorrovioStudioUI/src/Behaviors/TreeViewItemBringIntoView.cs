/*
 * Scrolls the TreeView to its selected item once, on the first selection whose container is found.
 * It unhooks its handlers on unload unless IsRdpRemoteDisconnect reports true.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Torrovio.Core.UI.Extensions;

namespace Torrovio.Studio.UI.Behaviors
{
    public class TreeViewItemBringIntoView : Behavior<TreeView>
    {
        /// <summary>
        /// Set after the first successful BringIntoView and never reset, so later selections do not
        /// scroll.
        /// </summary>
        private bool mFirstItemInView;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Unloaded += AssociatedObjectOnUnloaded;
            AssociatedObject.SelectedItemChanged += AssociatedObject_SelectedItemChanged;
        }

        private void AssociatedObject_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The TreeView's generator yields containers only for top-level items, so selecting a
            // nested item gives null and leaves the flag unset.
            var item = (TreeViewItem) AssociatedObject.ItemContainerGenerator.ContainerFromItem(AssociatedObject.SelectedItem);
            if (item != null && !mFirstItemInView)
            {
                item.BringIntoView();
                mFirstItemInView = true;
            }
        }

        private void AssociatedObjectOnUnloaded(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject.IsRdpRemoteDisconnect())
            {
                return;
            }

            AssociatedObject.SelectedItemChanged -= AssociatedObject_SelectedItemChanged;
            AssociatedObject.Unloaded -= AssociatedObjectOnUnloaded;
        }
    }
}
