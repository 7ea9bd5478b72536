/*
 * Finds the n-th node among the children of a tree path, validating the path and index before
 * walking the tree. The path's separators are normalized and it is split into segments. All
 * segments but the last locate the parent through FindNode. The last segment is matched against
 * that parent's children in order. A parent that is collapsed and has no children is expanded so
 * its children can be inspected, and it is collapsed again when nothing matches.
 */
using RaltaRix.Adapters.Controls;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Facets.Controls
{
    public class FacetsTreeViewControl : TreeView
    {
        [MemberVisibility(MemberVisibilityLevel.PublicApi)]
        public TreeNode FindNodeAtIndex(string path, int index)
        {
            // Empty or whitespace paths are rejected before any tree access.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new System.ArgumentException("Path must not be empty or whitespace.", nameof(path));
            }

            // The index is 1-based: 1 returns the first matching child, so 0 and negatives are
            // rejected.
            if (index < 1)
            {
                throw new System.ArgumentOutOfRangeException(nameof(index), "Index must be 1 or greater.");
            }

            // Normalize
            path = path.Replace('\\', PathSeparator).TrimEnd(PathSeparator);

            // Split into segments
            var segments = path.Split(PathSeparator);

            // Absolute path handling: if the path starts with ':' then the first
            // segment is empty. Treat such paths as relative to the root.
            if (segments.Length > 0 && segments[0] == string.Empty)
            {
                // Drops the empty first segment that a leading separator produces, so the rest of
                // the path is resolved from the root.
                var tmp = new string[segments.Length - 1];
                for (var i = 0; i < tmp.Length; i++)
                {
                    tmp[i] = segments[i + 1];
                }
                segments = tmp;
            }

            // If after normalization there are no segments (e.g. the path was
            // just ":" which denotes the root), return null since a root node
            // doesn't have a single-text search in this API.
            if (segments.Length == 0)
            {
                return null;
            }

            // Trailing separators were trimmed earlier, so an empty segment here can only come
            // from doubled separators inside the path.
            for (var i = 0; i < segments.Length; i++)
            {
                if (segments[i] == string.Empty)
                {
                    throw new System.ArgumentException("Path must not contain empty segments.", nameof(path));
                }
            }

            // Determine the parent node (the node whose Nodes collection contains
            // the matches). If segments.Length == 1 then the parent is the root.
            TreeNode parent = null;
            var wasCollapsed = false;
            TreeNode[] parentNodes;
            // With a single segment there is no parent to resolve, and the search runs over the
            // top-level Nodes.
            if (segments.Length == 1)
            {
                parentNodes = Nodes; // TreeView.Nodes (root)
            }
            else
            {
                // parent path = all segments except last as-is (preserves wildcards)
                var parentPath = string.Join(PathSeparator.ToString(), segments, 0, segments.Length - 1);

                // Find the parent node using FindNode which supports wildcards
                parent = FindNode(parentPath);
                // An unresolvable parent path yields null rather than an exception.
                if (parent == null)
                {
                    return null;
                }

                var children = parent.Nodes;

                // If the parent had no loaded children (and is collapsed), expand it
                // so we can inspect its children. Remember we expanded to restore
                // later.
                wasCollapsed = !parent.IsExpanded && children.Length == 0;
                // Children are only reloaded when the parent is collapsed and currently has none,
                // and the collection is re-read after Expand.
                if (wasCollapsed)
                {
                    parent.Expand();
                    children = parent.Nodes;
                }

                parentNodes = children;
            }

            // Only the last segment is matched against the children; the earlier segments were
            // used to find the parent.
            var lastSegment = segments[segments.Length - 1];

            // Iterate through parent nodes in their order, using the wildcard
            // comparer so segments may include '*' where appropriate.
            var matches = 0;
            // Matches are counted in collection order. With children "A", "B", "A", the segment
            // "A" and index 2, the second match is the third child and is returned.
            foreach (var n in parentNodes)
            {
                if (CompareWildcardString(lastSegment, n.Text))
                {
                    matches++;
                    if (matches == index)
                    {
                        return n;
                    }
                }
            }

            // Restore collapse state if we expanded the parent
            if (wasCollapsed)
            {
                // Restores the collapsed state that existed before the expand above.
                parent.Collapse();
            }

            return null;
        }
    }
}
