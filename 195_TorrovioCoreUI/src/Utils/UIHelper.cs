/*
 * Locates WPF elements by name or type in templates, the visual tree and the logical tree, and
 * uses those searches to show or hide tree view expander buttons. The tree searches are recursive
 * and depth-first: they return the first match in child order, or null when nothing matches. The
 * expander helpers take the first ToggleButton of each item and, through
 * TreeViewItemExtensions.HasVisibleItems, decide whether any root item still has visible children.
 * Containers that the ItemContainerGenerator has not created yet are ignored, so only realised
 * items are affected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using TreeView = System.Windows.Controls.TreeView;
using Torrovio.Core.UI.Extensions;

namespace Torrovio.Core.UI.Utils
{
    /// <summary>
    /// Contains utility methods to perform general functions for UI related actions.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Finds an element in a DataTemplate (for example in a ContentPresenter) and return it as a FrameworkElement.
        /// </summary>
        /// <param name="contentPresenter">ContentPresenter containing a DataTemplate with the given element.</param>
        /// <param name="elementName">Name of the element to be found.</param>
        /// <returns>FrameworkElement with the given name.</returns>
        public static FrameworkElement FindElement(ContentPresenter contentPresenter, string elementName)
        {
            return FindElement<FrameworkElement>(contentPresenter, elementName);
        }

        /// <summary>
        /// Finds an element in a DataTemplate (for example in a ContentPresenter) and return it.
        /// </summary>
        /// <typeparam name="T">Type of the element to be returned.</typeparam>
        /// <param name="contentPresenter">ContentPresenter containing a DataTemplate with the given element.</param>
        /// <param name="elementName">Name of the element to be found.</param>
        /// <returns>A element of the given type with the given name.<returns>
        public static T FindElement<T>(ContentPresenter contentPresenter, string elementName)
        {
            // FindName runs on the presenter's ContentTemplate with the presenter as templated
            // parent, so names inside the applied template are found; a null presenter or template
            // gives null.
            var element = contentPresenter?.ContentTemplate?.FindName(elementName, contentPresenter);
            // The cast throws InvalidCastException when the found element is not a T.
            return (T)element;
        }

        /// <summary>
        /// Finds an element in a control template and returns it as a FrameworkElement.
        /// </summary>
        /// <param name="container">FrameworkElement containing the given element.</param>
        /// <param name="elementName">Name of the element to find.</param>
        /// <returns>FrameworkElement element with the given name.</returns>
        public static FrameworkElement FindElement(FrameworkElement container, string elementName)
        {
            return FindElement<FrameworkElement>(container, elementName);
        }

        /// <summary>
        /// Finds an element in a control template and returns it.
        /// </summary>
        /// <typeparam name="T">The type of the element to be returned.</typeparam>
        /// <param name="container">FrameworkElement containing the given element.</param>
        /// <param name="elementName">Name of the element to find.</param>
        /// <returns>Element of the given type with the given name.<returns>
        public static T FindElement<T>(FrameworkElement container, string elementName)
        {
            // FindName resolves the name in the container's name scope; a null container yields
            // null.
            var element = container?.FindName(elementName);
            return (T)element;
        }

        /// <summary>
        /// Finds visual child of the provided visual object
        /// </summary>
        /// <typeparam name="T">Type of child to be returned</typeparam>
        /// <param name="obj">Visual Object</param>
        /// <returns>T element</returns>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Searches depth-first, pre-order: each child is tested before its own subtree, and a
            // whole subtree is searched before the next sibling. For a Grid holding a Border that
            // wraps a Button, followed by a second Button, a search for Button returns the wrapped
            // one.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                {
                    return (T)child;
                }

                T childItem = FindVisualChild<T>(child);
                if (childItem != null)
                {
                    return childItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds visual child of the provided visual object by its name
        /// </summary>
        /// <typeparam name="T">Type of child to be returned</typeparam>
        /// <param name="obj">Visual Object</param>
        /// <param name="name">name of the child to be returned</param>
        /// <returns>T element</returns>
        public static T FindVisualChild<T>(DependencyObject obj, string name) where T : DependencyObject
        {
            // Uses the same depth-first order as the type-only overload, but a match needs both
            // type T and the requested Name.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child is T && (child as FrameworkElement).Name == name)
                {
                    return (T)child;
                }

                var childItem = FindVisualChild<T>(child, name);
                if (childItem != null && (childItem as FrameworkElement).Name == name)
                {
                    return childItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds logical child of the provided logical object by its name
        /// </summary>
        /// <typeparam name="T">Type of child to be returned</typeparam>
        /// <param name="parent">Logical Object</param>
        /// <param name="name">name of the child to be returned</param>
        /// <returns>T element</returns>
        public static T FindLogicalChild<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            // LogicalTreeHelper can return plain objects such as strings; only DependencyObjects
            // are examined or descended into.
            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is DependencyObject childDp)
                {
                    // A T that is not a FrameworkElement has no Name to match, but its children
                    // are still searched.
                    if (childDp is T)
                    {
                        var fe = childDp as FrameworkElement;
                        if (fe != null && fe.Name == name)
                        {
                            return (T)childDp;
                        }
                    }

                    var childItem = FindLogicalChild<T>(childDp, name);
                    if (childItem != null)
                    {
                        return childItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the parent of the provided control by its name.
        /// </summary>
        /// <typeparam name="T">Type of parent to be returned</typeparam>
        /// <param name="control">Parent control</param>
        /// <returns>T element</returns>
        public static DependencyObject FindParent<T>(DependencyObject control)
        {
            // Walks up the visual tree one parent at a time; reaching the root gives a null
            // parent, which ends the recursion with null. The starting control is never tested,
            // and a match is returned as a DependencyObject, not as T.
            if (control == null)
            {
                return null;
            }

            DependencyObject current = VisualTreeHelper.GetParent(control);

            if (current is T)
            {
                return current;
            }
            else
            {
                return FindParent<T>(current);
            }
        }
        /// <summary>
        /// Toggles the expander image in the visual tree.
        /// <param name="currentItem">The treeview item.</param>
        /// <param name="visibility">Expander's visibility.</param>
        /// </summary>
        public static void ToggleExpanderImage(TreeViewItem currentItem, Visibility visibility)
        {
            if (currentItem == null)
            {
                return;
            }

            // The first ToggleButton in the item's visual tree is treated as its expander; an item
            // without one is left unchanged.
            if (!(FindVisualChild<ToggleButton>(currentItem) is ToggleButton toggleButton))
            {
                return;
            }

            // Showing also makes the button itself visible, while hiding leaves the button's own
            // Visibility as it is and only hides the inner image.
            if (visibility == Visibility.Visible)
            {
                toggleButton.Visibility = visibility;
            }

            // ApplyTemplate creates the template parts if they do not exist yet, so the FindName
            // call below can find them.
            toggleButton.ApplyTemplate();

            // Only a template element named _Grid that is a Viewbox is changed; any other template
            // leaves the image as it is.
            if (toggleButton.Template?.FindName("_Grid", toggleButton) is Viewbox grid)
            {
                grid.Visibility = visibility;
            }
        }

        /// <summary>
        /// Determines if all the children of a node are also leaf nodes and hides expander.
        /// </summary>
        /// <param name="parentControl">Parent control (treeview item).</param>
        public static void HideExpanderIfLeafNodesAreEmpty(ItemsControl parentControl)
        {
            // Acts only on a TreeView; any other ItemsControl, including a TreeViewItem, is
            // ignored.
            if (parentControl is TreeView)
            {
                // All root expanders follow one decision: if no root item has a visible child they
                // are all collapsed, otherwise all are made visible.
                ChangeChildVisibility(parentControl, ChildrenAreLeafOnly(parentControl) ? Visibility.Collapsed : Visibility.Visible);
            }
        }

        /// <summary>
        /// Returns true for an empty tree, or when no realised container has a visible child item;
        /// the loop stops at the first container that does.
        /// </summary>
        private static bool ChildrenAreLeafOnly(ItemsControl parentControl)
        {
            bool isLeafOnly = true;
            foreach (var items in parentControl.Items)
            {
                var treeViewItem = parentControl.ItemContainerGenerator.ContainerFromItem(items) as TreeViewItem;
                if (treeViewItem != null)
                {
                    {
                        if (TreeViewItemExtensions.HasVisibleItems(treeViewItem))
                        {
                            isLeafOnly = false;
                            break;
                        };
                    }
                }
            }
            return isLeafOnly;
        }

        private static void ChangeChildVisibility(ItemsControl parentControl, Visibility visibility)
        {
            foreach (var items in parentControl.Items)
            {
                var childControl = parentControl.ItemContainerGenerator.ContainerFromItem(items) as TreeViewItem;
                if (childControl != null)
                {
                    // Sets the first ToggleButton found in each realised container, which is that
                    // item's expander; only the control's direct items are touched, not deeper
                    // levels.
                    if (FindVisualChild<ToggleButton>(childControl) is FrameworkElement childToggle)
                    {
                        childToggle.Visibility = visibility;
                    }
                }
            }
        }
    }
}
