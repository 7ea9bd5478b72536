/*
 * Presents a WPF ToolBar through the virtual IWPFToolBar interface. FindToolBarItem locates an
 * item by comparing its Content or Header text with the requested caption. PerformClick then
 * raises the found Button's click through ReflectionHelper, and ShowDropDownMenu opens a
 * MenuItem's submenu or, failing that, the item's context menu. Both text lookups throw
 * ArgumentException when nothing suitable is found.
 */
using System;

using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System.Windows;
using System.Windows.Controls;
using RaltaRix.Translators.DotNet.WPF.Utilities;

namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFToolBarTranslator : WPFFrameworkElementTranslator, IWPFToolBar
    {
        #region Constructor
        public WPFToolBarTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }
        #endregion

        #region Helper Methods
        public override Boolean Supports(Object o)
        {
            if (o == null)
            {
                return false;
            }

            if (o is ToolBar) return true;
            return false;
        }

        public override String VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFToolBar, RaltaRix.Adapters.DotNet.Interfaces";
            }

            return string.Empty;
        }

        public override String TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.WPF.ToolBar, RaltaRix.Adapters.DotNet";
            }

            return string.Empty;
        }
        #endregion

        #region IVirtualToolBar Members
        /// <summary>The items of the tool bar (a vendor's menu or ribbon counts its own).</summary>
        public virtual int GetGroupCount(ref ObjectUri o)
        {
            ToolBar toolBar = GetUIElement<ToolBar>(o);
            // A ToolBar that cannot be resolved counts as having 0 items instead of throwing,
            // unlike the text lookups below.
            return toolBar == null ? 0 : toolBar.Items.Count;
        }

        /// <summary>Clicks the button of the tool bar whose content reads buttonText.</summary>
        public virtual void PerformClick(ref ObjectUri o, string buttonText)
        {
            // Because of the as-cast, an item whose text matches but that is not a Button, such as
            // a MenuItem or a ToggleButton, is reported as missing.
            Button button = FindToolBarItem(o, buttonText) as Button;
            if (button == null)
            {
                throw new ArgumentException("No button '" + buttonText + "' on the tool bar", nameof(buttonText));
            }
            ReflectionHelper.ButtonOnClick(button);
        }

        /// <summary>Opens the drop-down menu of the item whose content reads buttonText: a menu item's submenu, else its context menu.</summary>
        public virtual void ShowDropDownMenu(ref ObjectUri o, string buttonText)
        {
            FrameworkElement item = FindToolBarItem(o, buttonText);
            // A MenuItem opens its own submenu. Any other item needs a ContextMenu, and a null
            // result (no match) falls through to the exception.
            if (item is MenuItem)
            {
                ((MenuItem)item).IsSubmenuOpen = true;
            }
            else if (item != null && item.ContextMenu != null)
            {
                // PlacementTarget is set before the menu opens so that the context menu is placed
                // against the item.
                item.ContextMenu.PlacementTarget = item;
                item.ContextMenu.IsOpen = true;
            }
            else
            {
                throw new ArgumentException("No drop-down menu for '" + buttonText + "' on the tool bar", nameof(buttonText));
            }
        }

        FrameworkElement FindToolBarItem(ObjectUri o, string buttonText)
        {
            ToolBar toolBar = GetUIElement<ToolBar>(o);
            if (toolBar == null)
            {
                throw new ArgumentNullException(nameof(o));
            }
            // Only top-level items are searched and the first match wins. The comparison is exact
            // and case-sensitive and uses ToString on non-string content, so a button labelled
            // "Save" matches "Save" but not "save".
            foreach (object item in toolBar.Items)
            {
                ContentControl content = item as ContentControl;
                HeaderedItemsControl headered = item as HeaderedItemsControl;
                object text = content != null ? content.Content : headered != null ? headered.Header : null;
                if (text != null && text.ToString() == buttonText)
                {
                    // This cast holds because text is non-null only for ContentControl or
                    // HeaderedItemsControl items, and both are FrameworkElements.
                    return (FrameworkElement)item;
                }
            }
            return null;
        }
        #endregion
    }
}
