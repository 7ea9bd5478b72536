/*
 * Decides whether a tree view item has any visible children by reading the IsVisible flag of each
 * bound item; UIHelper uses it to decide whether expanders are shown.
 */
using System.Linq;
using System.Windows.Controls;

namespace Torrovio.Core.UI.Extensions
{
    /// <summary>
    /// Extension methods for ImplementationTool TreeView Item.
    /// </summary>
    public static class TreeViewItemExtensions
    {
        /// <summary>
        /// Determines if the TreeView item has visible items
        /// </summary>
        /// <param name="item">TreeView item</param>
        /// <returns> True if TreeView Item has visible items otherwise False</returns>
        public static bool HasVisibleItems(this TreeViewItem item)
        {
            // An empty Items collection gives false; every item is cast to ModelBindableBase, so
            // any other item type throws InvalidCastException.
            return item.Items.Cast<object>().Any(tvItem => ((Shared.ViewModels.ModelBindableBase)tvItem).IsVisible);
        }
    }
}
