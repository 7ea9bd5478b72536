/*
 * Static helpers walk and reshape a WPF TreeView whose Items are TreeViewItem objects added
 * directly. TraverseChildren is the core walk: depth-first, each item before its children, with a
 * callback that ends the whole walk by returning false; expand, collapse, find and TraverseTree
 * are built on it. FilterTree removes branches and records each removal as a
 * FilteredTreeViewBranch, and RestoreFilteredItems replays those records in reverse to put the
 * branches back at their old indexes. The two must therefore be paired, with the tree left
 * unchanged between them. SearchControlTree reports every item to a callback, collects the matches
 * and can expand their ancestors.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    public class TreeViewHelper
    {
        /// <summary>
        /// Makes sure this node is visible in the tree, expanding all parents as needed.
        /// </summary>
        public static void EnsureVisible(TreeViewItem item)
        {
            // Walks up the Parent chain and expands each TreeViewItem ancestor, stopping at the
            // first parent that is not a TreeViewItem, such as the TreeView itself. The item
            // itself is not expanded.
            if (item.Parent is not TreeViewItem treeItem)
            {
                return;
            }

            treeItem.IsExpanded = true;
            EnsureVisible(treeItem);
        }

        /// <summary>
        /// Gets rid of all items in the root of the tree.
        /// </summary>
        public static void ClearTree(TreeView treeView)
        {
            if (treeView.Items.Count == 0)
            {
                return;
            }

            ClearItems(treeView);
        }

        /// <summary>
        /// Recursively removes items in reverse so lower-level objects get removed first, and remove top-down.
        /// </summary>
        public static void ClearItems(ItemsControl control)
        {
            // Removing from the highest index down keeps the remaining indexes valid. Each child's
            // own items are cleared before the child is removed from its container.
            for (int entryIndex = control.Items.Count - 1; entryIndex >= 0; entryIndex--)
            {
                if (control.Items[entryIndex] is ItemsControl bindingEntry)
                {
                    ClearItems(bindingEntry);
                }

                control.Items.RemoveAt(entryIndex);
            }
        }

        /// <summary>
        /// Recursively expands all child items in the tree, starting at the supplied parent.
        /// </summary>
        public static void ExpandItems(TreeViewItem parent)
        {
            // The assignment expression evaluates to true, so the traversal never stops early and
            // reaches every descendant.
            static bool ExpandAction(TreeViewItem item)
            {
                return item.IsExpanded = true;
            }

            TraverseChildren(parent, ExpandAction, true);
        }

        /// <summary>
        /// Recursively collapses all child items in the tree, starting at the supplied parent. 
        /// </summary>
        public static void CollapseItems(TreeViewItem parent)
        {
            static bool CollapseAction(TreeViewItem item)
            {
                // Returning true keeps the traversal going, so every descendant is collapsed,
                // including the starting item.
                item.IsExpanded = false;
                return true;
            }
            
            TraverseChildren(parent, CollapseAction, true);
        }

        /// <summary>
        /// Iterates over the list of filtered branches in reverse to replace any filtered-out items in the tree.
        /// </summary>
        public static void RestoreFilteredItems(List<FilteredTreeViewBranch> filteredBranches)
        {
            // Removals are recorded with higher indexes first, so replaying in reverse inserts
            // lower indexes first and each OldIndex points at the right slot again. For example,
            // if B at index 1 and D at index 3 are removed from [A,B,C,D], the records are D@3
            // then B@1. Replaying gives B@1, making [A,B,C], then D@3, making [A,B,C,D].
            for (int branchIndex = filteredBranches.Count - 1; branchIndex >= 0; branchIndex--)
            {
                var filteredBranch = filteredBranches[branchIndex];
                filteredBranch.Parent.Items.Insert(filteredBranch.OldIndex, filteredBranch.Branch);
            }

            // Clearing the list prevents the same branches from being inserted a second time.
            filteredBranches.Clear();
        }

        /// <summary>
        /// Searches an entire tree view's items, potentially a recursive call, and returns a list of the tree items that
        /// don't match the predicate. 
        /// </summary>
        public static List<FilteredTreeViewBranch> FilterTree(
            TreeView treeView,
            Func<TreeViewItem, bool> filterFunc
        )
        {
            var removedBranches = new List<FilteredTreeViewBranch>();
            // Roots are visited from last to first so that removing one does not shift the indexes
            // still to be checked. As a result, the records for a given parent are always in
            // descending index order.
            for (int i = treeView.Items.Count - 1; i >= 0; i--)
            {
                if (treeView.Items[i] is not TreeViewItem branch)
                {
                    continue;
                }

                // A root is removed only when FilterBranch reports that it and all its descendants
                // satisfy filterFunc. Roots that are kept may still have had descendants removed
                // and recorded inside FilterBranch. An empty tree yields an empty list.
                if (FilterBranch(treeView, branch, removedBranches, filterFunc))
                {
                    removedBranches.Add(new FilteredTreeViewBranch
                    {
                        Parent = treeView,
                        Branch = branch,
                        OldIndex = i,
                    });
                    treeView.Items.RemoveAt(i);
                }
            }

            return removedBranches;
        }

        /// <summary>
        /// Searches an entire tree view's items, potentially a recursive call, and returns a list of the tree items that
        /// match the given predicate. The supplied result action will be performed on both items that do and do not match.
        /// </summary>
        public static List<TreeViewItem> SearchControlTree(
            TreeView treeView,
            Func<TreeViewItem, bool> searchFunc, 
            Action<TreeViewItem, bool> resultAction,
            bool focusFirstResult = true,
            bool ensureResultsVisible = true
        )
        {
            // An empty tree returns null rather than an empty list, so callers must check for
            // null.
            if (treeView.Items.Count == 0)
            {
                return null;
            }

            // Dispatcher processing stays suspended until the method returns, while many items may
            // be expanded and passed to resultAction.
            using var dispatcherDisable = treeView.Dispatcher.DisableProcessing();

            var matches = new List<TreeViewItem>();
            // The foreach casts every root to TreeViewItem, so any other item type throws
            // InvalidCastException.
            foreach (TreeViewItem item in treeView.Items)
            {
                SearchTreeItems(item, searchFunc, resultAction, ensureResultsVisible, matches);
            }

            if (focusFirstResult && matches.Count > 0)
            {
                // Matches are collected in pre-order, so the first match is the topmost one in
                // display order.
                matches[0].BringIntoView();
            }

            return matches;
        }

        /// <summary>
        /// Find items in tree that match predicate. Search the entire tree, optionally stopping at the first match.
        /// </summary>
        public static List<TreeViewItem> FindItemsInTree(
            TreeView tree,
            Func<TreeViewItem, bool> searchFunc,
            bool stopOnFirstResult
        )
        {
            List<TreeViewItem> results = new List<TreeViewItem>();
            foreach (TreeViewItem rootItem in tree.Items)
            {
                // TreeViewItemAction returns false after the first match when stopOnFirstResult is
                // set. That false ends TraverseChildren, and the check below then skips the
                // remaining roots, leaving at most one result.
                bool traverseResult = TraverseChildren(rootItem, TreeViewItemAction, false);
                if (!traverseResult)
                {
                    return results;
                }
            }

            return results;

            // This local function captures results and stopOnFirstResult from the enclosing method
            // and runs once for each item visited.
            bool TreeViewItemAction(TreeViewItem item)
            {
                if (searchFunc(item))
                {
                    results.Add(item);

                    if (stopOnFirstResult)
                    {
                        return false;
                    }
                }

                return true;
            }

        }

        /// <summary>
        /// Iterates over the top-level entries in the supplied tree, using the TraverseChildren method to traverse their children.
        /// </summary>
        public static bool TraverseTree(TreeView tree, Func<TreeViewItem, bool> itemAction, bool traverseLevelChildrenInReverse = false)
        {
            // A null action returns false without visiting anything, the same result as a
            // traversal that was cut off.
            if (itemAction == null)
            {
                return false;
            }

            // Reverse order visits roots and each level's children from last to first, but each
            // item is still visited before its own children. Items that are not TreeViewItem are
            // skipped.
            if (traverseLevelChildrenInReverse)
            {
                for (int index = tree.Items.Count - 1; index >= 0; index--)
                {
                    if (tree.Items[index] is TreeViewItem rootItem)
                    {
                        if (!TraverseChildren(rootItem, itemAction, traverseLevelChildrenInReverse))
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                for (int index = 0; index < tree.Items.Count; index++)
                {
                    if (tree.Items[index] is TreeViewItem rootItem)
                    {
                        if (!TraverseChildren(rootItem, itemAction, traverseLevelChildrenInReverse))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Traverse all child items of the supplied item, using the supplied Func to decide how to process each item.
        /// </summary>
        public static bool TraverseChildren(TreeViewItem item, Func<TreeViewItem, bool> itemAction, bool traverseLevelChildrenInReverse = false)
        {
            if (itemAction == null)
            {
                return false;
            }

            // Traverse the item itself, potentially cutting the traversal off
            if (!itemAction(item))
            {
                return false;
            }

            // Traverse the children
            if (traverseLevelChildrenInReverse)
            {
                for (int index = item.Items.Count - 1; index >= 0; index--)
                {
                    if (item.Items[index] is TreeViewItem childItem)
                    {
                        if (!TraverseChildren(childItem, itemAction, traverseLevelChildrenInReverse))
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                for (int index = 0; index < item.Items.Count; index++)
                {
                    if (item.Items[index] is TreeViewItem childItem)
                    {
                        if (!TraverseChildren(childItem, itemAction, traverseLevelChildrenInReverse))
                        {
                            return false;
                        }
                    }
                }
            }

            
            return true;
        }

        /// <summary>
        /// Iterates over the supplied tree view item, filtering each child using the supplied func. Touches the entire tree.
        /// </summary>
        private static bool FilterBranch(
            TreeView treeView,
            TreeViewItem entry,
            List<FilteredTreeViewBranch> filteredBranches,
            Func<TreeViewItem, bool> filterFunc
        )
        {
            // allChildrenFiltered stays true when the entry has no children, so a leaf is
            // removable whenever filterFunc accepts it. validChildren actually holds the indexes
            // of children that reported themselves removable.
            bool allChildrenFiltered = true;
            List<int> validChildren = null;
            if (entry.Items.Count > 0)
            {
                validChildren = new List<int>();
                for (int i = 0; i < entry.Items.Count; i++)
                {
                    // Each child is processed before the entry itself, so removals made deeper in
                    // the tree are recorded before this entry's own.
                    if (!FilterBranch(treeView, entry.Items[i] as TreeViewItem, filteredBranches, filterFunc))
                    {
                        allChildrenFiltered = false;
                    }
                    else
                    {
                        validChildren.Add(i);
                    }
                }
            }

            // The non-short-circuiting & means filterFunc is called on every entry, even when some
            // child was kept. A removable entry keeps its removable children attached, so they go
            // out and come back together with it, and no separate records are made for them.
            if (filterFunc(entry) & allChildrenFiltered)
            {
                return true;
            }

            if (validChildren != null)
            {
                // This is reached only when the entry is kept. Its removable children are taken
                // out from the highest index down so the stored indexes stay correct, and their
                // descending order is what RestoreFilteredItems relies on.
                for (int i = validChildren.Count - 1; i >= 0; i--)
                {
                    int validChildIndex = validChildren[i];
                    filteredBranches.Add(new FilteredTreeViewBranch
                    {
                        Parent = entry,
                        Branch = entry.Items[validChildIndex] as ItemsControl,
                        OldIndex = validChildIndex,
                    });
                    entry.Items.RemoveAt(validChildIndex);
                }
            }

            return false;
        }

        /// <summary>
        /// Recursively iterates over the supplied control's tree, searching the control using the supplied Func,
        /// taking the supplied action on each and every item regardless of whether it match or not. 
        /// </summary>
        private static bool SearchTreeItems(
            TreeViewItem control,
            Func<TreeViewItem, bool> searchFunc,
            Action<TreeViewItem, bool> resultAction,
            bool ensureResultsVisible,
            List<TreeViewItem> results
        )
        {
            // resultAction receives every item, both matches and non-matches, before any of its
            // children are searched.
            bool treeContainsText = searchFunc(control);
            resultAction(control, treeContainsText);
            if (treeContainsText)
            {
                if (ensureResultsVisible)
                {
                    EnsureVisible(control);
                }
                results.Add(control);
            }

            bool isAnyChildrenMatched = false;
            int index = 0;
            foreach (TreeViewItem item in control.Items)
            {
                // The |= operator evaluates every call, so every child is searched even after an
                // earlier child has matched.
                isAnyChildrenMatched |= SearchTreeItems(item, searchFunc, resultAction, ensureResultsVisible, results);
                index++;
            }

            // The result is true when this item or any of its descendants matched.
            return isAnyChildrenMatched || treeContainsText;
        }

    }

    /// <summary>
    /// A data structure used by the treeview helper's filtering operations.
    /// </summary>
    public class FilteredTreeViewBranch
    {
        /// <summary>
        /// Branch is the removed container; Parent is the TreeView or TreeViewItem it was taken
        /// from.
        /// </summary>
        public ItemsControl Branch { get; set; }
        public ItemsControl Parent { get; set; }

        /// <summary>
        /// OldIndex is the branch's position in Parent.Items at the time it was removed. It is only
        /// valid if every later removal is restored first.
        /// </summary>
        public int OldIndex { get; set; }
    }
}
