/*
 * Adds item-level reading for any WPF ItemsControl on top of the FrameworkElement translator.
 * GetItemContent finds the generated container for one item and returns the Text of every
 * TextBlock in that container's visual tree, in the order TreeHelper yields them.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFItemsControlTranslator : WPFFrameworkElementTranslator, IWPFItemsControl
    {
        public WPFItemsControlTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        public override Boolean Supports(Object o)
        {
            if (o == null) return false;

            if (o is ItemsControl) return true;

            return false;
        }

        public virtual String[] GetItemContent(ref ObjectUri o, Int32 itemIndex)
        {
            ItemsControl itemsControl = this.GetUIElement<ItemsControl>(o);

            if (itemsControl == null) throw (new ArgumentNullException("o"));

            System.Windows.Controls.ContentControl itemContainer = itemsControl.ItemContainerGenerator.ContainerFromIndex(itemIndex) as System.Windows.Controls.ContentControl;
            // ContainerFromIndex returns null for an out-of-range index and for an item whose
            // container is not generated, such as a virtualized item scrolled out of view. Those
            // cases, and containers that are not ContentControls, give an empty array instead of
            // an error.
            if (itemContainer == null) return new String[0];

            var listContent = TreeHelper.GetVisualDescendants<TextBlock>(itemContainer).ToList();
            Int32 sizeContent = listContent.Count();
            String[] content = new String[sizeContent];
            for (Int32 i = 0; i < sizeContent; i++)
            {
                TextBlock textBlock = listContent.ElementAt(i);
                // A null entry from the descendant list becomes an empty string, so the array
                // length always equals the number of entries found.
                content[i] = textBlock == null ? string.Empty : textBlock.Text;
            }

            return (content);
        }
    }
}
