namespace RaltaRix.Translators.DotNet.WPF.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    /// <summary>
    /// Static helpers that search the visual and logical trees. Searches are depth-first, and a
    /// parent is checked before its children.
    /// </summary>
    public class TreeHelper
    {
        /// <summary>
        /// Finds the visual child.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            var child = default(T);
            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < numVisuals; i++)
            {
                var v = (Visual) VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }

                if (child != null)
                {
                    break;
                }
            }

            return child;
        }

        /// <summary>
        /// Finds the visual child.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent">The parent.</param>
        /// <param name="index">Index of the child</param>
        /// <returns></returns>
        public static T GetVisualChild<T>(Visual parent, int index) where T : Visual
        {
            var child = default(T);
            // Counts hits at this level only. A hit is a child that is a T, or a child whose
            // subtree gave back a T.
            var hitCount = 0;
            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < numVisuals; i++)
            {
                var v = (Visual) VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    // The same index is passed down unchanged, so each subtree applies it again to
                    // its own children.
                    child = GetVisualChild<T>(v, index);
                }

                if (child != null)
                {
                    // For example, with index 1 and children A (a T) and B (a T), A is counted as
                    // 0 and B is returned.
                    if (hitCount == index)
                    {
                        break;
                    }

                    hitCount += 1;
                }
            }

            return child;
        }

        /// <summary>
        /// Find the last visual child below the visual tree
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        public static T GetVisualChildLast<T>(Visual parent) where T : Visual
        {
            var child = default(T);
            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < numVisuals; i++)
            {
                var v = (Visual) VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                // If a T with children holds no childless T below it, the recursion yields null
                // and the search moves on to the next sibling.
                if ((child == null) || (VisualTreeHelper.GetChildrenCount(child) != 0))
                {
                    child = GetVisualChildLast<T>(v);
                }

                if (child != null)
                {
                    break;
                }
            }

            return child;
        }

        /// <summary>
        /// Find the last visual child below the visual tree
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent">The parent.</param>
        /// <param name="index">The index of child</param>
        /// <returns></returns>
        public static T GetVisualChildLast<T>(Visual parent, int index) where T : Visual
        {
            var child = default(T);
            var hitCount = 0;
            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < numVisuals; i++)
            {
                var v = (Visual) VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if ((child == null) || (VisualTreeHelper.GetChildrenCount(child) != 0))
                {
                    child = GetVisualChildLast<T>(v, index);
                }

                if (child != null)
                {
                    if (hitCount == index)
                    {
                        break;
                    }

                    hitCount += 1;
                }
            }

            return child;
        }

        /// <summary>
        /// Attemps to locate a particular type of a child object from the parent object
        /// </summary>
        /// <typeparam name="childItem">Type of the object to be found</typeparam>
        /// <param name="obj">The parent object on which to search the child</param>
        /// <returns>An object of type childItem if it is found; otherwise null</returns>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            // Same search as GetVisualChild, but for any DependencyObject. The child count is read
            // again on every pass.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if ((child != null) && child is childItem)
                {
                    return (childItem) child;
                }

                var childOfChild = FindVisualChild<childItem>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Forces the generator.
        /// </summary>
        /// <param name="control">The control.</param>
        public static void ForceGenerator(ItemsControl control)
        {
            IItemContainerGenerator generator = control.ItemContainerGenerator;
            {
                var position = generator.GeneratorPositionFromIndex(0);
                // Passing true lets generation start at an item that already has a container.
                // Disposing the returned object ends the generation batch.
                using (generator.StartAt(position, GeneratorDirection.Forward, true))
                {
                    foreach (var item in control.Items)
                    {
                        var container = generator.GenerateNext();
                        generator.PrepareItemContainer(container);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the ancestor.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <returns></returns>
        public static T FindAncestor<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            // The object itself is never returned, because the search starts at its visual parent.
            // Returns null once the root is passed.
            var parent = VisualTreeHelper.GetParent(dependencyObject);

            if (parent == null)
            {
                return null;
            }

            var parentT = parent as T;

            return parentT ?? FindAncestor<T>(parent);
        }

        /// <summary>
        /// Gets all the visual children of a <see cref="DependencyObject"/>.
        /// </summary>
        /// <param name="parent">
        /// The dependency object from which the children will be retrieved.
        /// </param>
        /// <returns>
        /// An <see cref="IEnumerable{DependencyObject}"/> of all visual children of the target
        /// dependency object.
        /// </returns>
        public static IEnumerable<DependencyObject> GetVisualChildren(DependencyObject parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            int numChildren = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < numChildren; i++)
            {
                yield return VisualTreeHelper.GetChild(parent, i);
            }
        }

        /// <summary>
        /// Gets all the visual descendants of a dependency object.
        /// </summary>
        /// <typeparam name="T">
        /// The type of visual objects to return.
        /// </typeparam>
        /// <param name="d">
        /// The dependency object from which the descendants will be retrieved.
        /// </param>
        /// <returns>
        /// An <see cref="IEnumerable{DependencyObject}"/> containing all the visual descendants of
        /// the specified type.
        /// </returns>
        public static IEnumerable<T> GetVisualDescendants<T>(DependencyObject d)
            where T : DependencyObject
        {
            // The results are lazy, and a parent comes before its own descendants. Each depth
            // level adds a nested enumerator.
            int numChildren = VisualTreeHelper.GetChildrenCount(d);

            for (int i = 0; i < numChildren; i++)
            {
                var child = VisualTreeHelper.GetChild(d, i);

                if (child is T)
                {
                    yield return (T) child;
                }

                foreach (T descendant in GetVisualDescendants<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Gets all the logical descendants of a dependency object.
        /// </summary>
        /// <typeparam name="T">
        /// The type of logical objects to return.
        /// </typeparam>
        /// <param name="d">
        /// The dependency object from which the descendants will be retrieved.
        /// </param>
        /// <returns>
        /// An <see cref="IEnumerable{DependencyObject}"/> containing all the logical descendants of
        /// the specified type.
        /// </returns>
        public static IEnumerable<T> GetLogicalDescendants<T>(DependencyObject d)
            where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(d))
            {
                var dependencyObjectChild = child as DependencyObject;

                // Logical children can be plain objects, such as content strings. These are
                // skipped, and nothing below them is walked.
                if (dependencyObjectChild == null)
                {
                    continue;
                }

                if (dependencyObjectChild is T)
                {
                    yield return (T) dependencyObjectChild;
                }

                foreach (T descendant in GetLogicalDescendants<T>(dependencyObjectChild))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Gets the templated parent.
        /// </summary>
        /// <param name="depObj">
        /// The dependency object.
        /// </param>
        /// <returns>
        /// The templated parent of the <see cref="DependencyObject"/> or 
        /// <code>
        /// null
        /// </code>
        /// .
        /// </returns>
        public static DependencyObject GetTemplatedParent(DependencyObject depObj)
        {
            var element = depObj as FrameworkElement;
            var contentElem = depObj as FrameworkContentElement;

            if (element != null)
            {
                return element.TemplatedParent;
            }

            if (contentElem != null)
            {
                return contentElem.TemplatedParent;
            }

            // Null for objects that are neither FrameworkElement nor FrameworkContentElement, and
            // for objects with no templated parent.
            return null;
        }

        public static DependencyObject FindNextLogicalTreeObject(DependencyObject depObj)
        {
            // Only the first visual child is examined, because every path through the loop body
            // returns.
            foreach (var child in GetVisualChildren(depObj))
            {
                var templatedParent = GetTemplatedParent(child);

                if (templatedParent != null)
                {
                    // The templated parent is returned only if it has at least one logical child.
                    // Otherwise the search goes down through the first visual child.
                    foreach (var templatedParentChild in LogicalTreeHelper.GetChildren(templatedParent))
                    {
                        return templatedParent;
                    }
                }

                return FindNextLogicalTreeObject(child);
            }

            return null;
        }

        public static IEnumerable<DependencyObject> FindNextLogicalTreeObjects(DependencyObject depObj)
        {
            foreach (var child in GetVisualChildren(depObj))
            {
                DependencyObject templatedParent = GetTemplatedParent(child);

                if (templatedParent != null)
                {
                    // The templated parent is yielded once for each of its own visual children. It
                    // may appear several times, or not at all when it has none.
                    foreach (var childTemplatedParent in GetVisualChildren(templatedParent))
                    {
                        yield return templatedParent;
                    }
                }

                // The descendants of each child follow, but never the child itself.
                foreach (var descendant in GetVisualDescendants<DependencyObject>(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
