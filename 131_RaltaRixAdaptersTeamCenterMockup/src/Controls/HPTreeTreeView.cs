/*
 * Finds tree nodes for an automation tree view in one of three ways: by a path of labels, by a
 * single label, or by a regular expression. Nodes are matched on their text, or on a cell chosen
 * by column index or column name. The anchored FindNode overloads walk the path one level at a
 * time and try sibling matches when a branch fails. A leading empty segment hands the rest to
 * FindNodeByTextRecursively, which finds the first label at any depth and passes the remaining
 * labels back to FindNode. Every search is depth first and returns the first hit or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.TeamCenterMockup.Controls;

namespace RaltaRix.Adapters.TeamCenterMockup.Controls {

    public class HPTreeTreeView : RaltaRix.Adapters.Controls.TreeView 
    {
        /// <summary>
        /// This is an anchored path lookup: segment 0 must match an entry of nodeList itself,
        /// segment 1 one of its children, and so on, using Control.CompareWildcardString. For
        /// example, with ["A", "B"], suppose the first top-level node that passes the comparison
        /// with "A" has no child that passes with "B". The loop then tries the next such top-level
        /// node instead of giving up.
        /// </summary>
        protected override ITreeViewTargetNode FindNode(string[] textArray, IList nodeList) 
        {
            int index;
            ITreeViewTargetNode targetNode = null;
            // An empty first segment removes the anchor, so the remaining segments shift one place
            // left and are searched for anywhere below nodeList.
            if (textArray[0] == string.Empty)
            {
                string[] newTextArray = new string[textArray.Length - 1];
                for (index = 0; index < textArray.Length - 1; ++index)
                    newTextArray[index] = textArray[index + 1];
                return this.FindNodeByTextRecursively(newTextArray, nodeList);
            }

            foreach (ITreeViewTargetNode node in nodeList)
            {
                // matching containers
                if (Control.CompareWildcardString(textArray[0], node.Text))
                {
                    // The last segment has matched, so this node is the result. Otherwise, the
                    // remaining segments are compared only against this node's direct children.
                    if (textArray.Length == 1)
                    {
                        targetNode = node;
                        return targetNode;
                    }
                    string[] newTextArray = new string[textArray.Length - 1];
                    for (index = 0; index < textArray.Length - 1; ++index)
                        newTextArray[index] = textArray[index + 1];
                    targetNode = FindNode(newTextArray, node.Nodes);
                    // A null result means this branch failed, and falling through lets later
                    // matching siblings be tried.
                    if (targetNode != null)
                        return targetNode;
                }
            }
            return null;
        }
    
		/// <summary>
		/// Performs the same walk as the text overload, but compares each level against the node's
		/// value in the given column index, and passes that column down to every level.
		/// </summary>
		protected override ITreeViewTargetNode FindNode(string[] textArray, IList nodeList, int column) 
		{
            int index;
			ITreeViewTargetNode targetNode = null;
			if(textArray[0] == string.Empty) 
			{
				string[] newTextArray = new String[textArray.Length - 1];
				for(index = 0; index < textArray.Length - 1; ++index)
					newTextArray[index] = textArray[index + 1];
				return FindNodeByTextRecursively(newTextArray, nodeList, column);
			}

			foreach(ITreeViewTargetNode node in nodeList) 
			{
				// matching containers
				if(Control.CompareWildcardString(textArray[0], node.GetValue(column))) 
				{
                    if (textArray.Length == 1) 
					{
						targetNode = node;
						return targetNode;
					}
					string[] newTextArray = new string[textArray.Length - 1];
					for(index = 0; index < textArray.Length - 1; ++index)
						newTextArray[index] = textArray[index + 1];
					targetNode = FindNode(newTextArray, node.Nodes, column);
					if(targetNode != null)
						return targetNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Performs the same walk again, comparing the value in the named column at each level.
		/// </summary>
		protected override ITreeViewTargetNode FindNode(string[] textArray, IList nodeList, string columnName) 
		{
			int index;
			ITreeViewTargetNode targetNode = null;
			if(textArray[0] == string.Empty) 
			{
				string[] newTextArray = new String[textArray.Length - 1];
				for(index = 0; index < textArray.Length - 1; ++index)
					newTextArray[index] = textArray[index + 1];
				return FindNodeByTextRecursively(newTextArray, nodeList, columnName);
			}

			foreach(ITreeViewTargetNode node in nodeList) 
			{
				// matching containers
				if(Control.CompareWildcardString(textArray[0], node.GetValue(columnName))) 
				{
                    if (textArray.Length == 1) 
					{
						targetNode = node;
						return targetNode;
					}
					string[] newTextArray = new string[textArray.Length - 1];
					for(index = 0; index < textArray.Length - 1; ++index)
						newTextArray[index] = textArray[index + 1];
					targetNode = FindNode(newTextArray, node.Nodes, columnName);
					if(targetNode != null)
						return targetNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Appends every matching node at any depth to the caller's matchedNodes, a parent before
		/// its children, and never clears the list. A non-null regex takes precedence and label is
		/// then ignored. Without a regex, the text must equal label exactly. Children are searched
		/// whether or not their parent matched, so nested matches are all collected.
		/// </summary>
		protected override void FindAllNodesRecursively(string label, Regex regex, IList nodeList, List<ITreeViewTargetNode> matchedNodes) 
		{
			foreach(ITreeViewTargetNode node in nodeList) 
			{
				if (regex != null) 
				{
					if(regex.IsMatch(node.Text))
						matchedNodes.Add(node);
				} 
				else 
				{
					if(node.Text == label)
						matchedNodes.Add(node);
				}
				// search it's sub nodes as well
				FindAllNodesRecursively(label, regex, node.Nodes, matchedNodes);
			}
		}
	
		//
		// find tree node with the specified text
		//
		protected override ITreeViewTargetNode FindNodeByTextRecursively(string[] label, IList nodeList) 
		{
			// If only 1 node is specified, just find it based on that nodes text
			// Just search for all of the nodes in the tree and add nodes with names that matches the input string
			if(label.Length == 1) 
			{
				// With a single label, each node is checked before its subtree, and the first node
				// whose text equals the label exactly is returned.
				foreach(ITreeViewTargetNode node in nodeList) 
				{
					if(node.Text == label[0])
						return node;
					ITreeViewTargetNode childSearch = FindNodeByTextRecursively(label, node.Nodes);
					if(childSearch != null)
						return childSearch;
				}
			} 
			else 
			{
				// if multiple nodes are specified loop thru and find the parent node, then enter into it
				// to get the child specified in the array ...
				foreach(ITreeViewTargetNode node in nodeList) 
				{
					// If this node matches, then get the children.
					if(node.Text == label[0]) 
					{
						// Only the first label is matched exactly, at any depth. The remaining
						// labels go to the anchored FindNode, so they must sit one level apart
						// directly below this node and are compared as wildcards.
						string[] newLabel = new String[label.Length - 1];
						for(int index = 0; index < label.Length - 1; ++index)
							newLabel[index] = label[index + 1];
						ITreeViewTargetNode childSearch = this.FindNode(newLabel, node.Nodes);
						if(childSearch != null)
							return childSearch;
						// If the rest of the path fails under a matching node, that node's
						// descendants are not searched for another label[0]; the search moves on
						// to its siblings.
						continue;
					}
						
					// Otherwise, go thru the child nodes looking for a match.
					ITreeViewTargetNode nestedSearch = FindNodeByTextRecursively(label, node.Nodes);
					// A non-matching node has its whole subtree searched with the full label list
					// before the next sibling is tried.
					if(nestedSearch != null)
						return nestedSearch;
				}
			}
			// We didn't find it in this sublist, return null.
			return null;
		}

		/// <summary>
		/// Performs the same search, but uses the value in the given column index both for the
		/// exact comparisons and for the anchored handoff.
		/// </summary>
		protected override ITreeViewTargetNode FindNodeByTextRecursively(string[] label, IList nodeList, int column) 
		{
			// If only 1 node is specified, just find it based on that nodes text
			// Just search for all of the nodes in the tree and add nodes with names that matches the input string
			if(label.Length == 1) 
			{
				foreach(ITreeViewTargetNode node in nodeList) 
				{
					if(node.GetValue(column) == label[0])
						return node;
					ITreeViewTargetNode childSearch = FindNodeByTextRecursively(label, node.Nodes, column);
					if(childSearch != null)
						return childSearch;
				}
			} 
			else 
			{
				// if multiple nodes are specified loop thru and find the parent node, then enter into it
				// to get the child specified in the array ...
				foreach(ITreeViewTargetNode node in nodeList) 
				{
					// If this node matches, then go through the children looking for a match to the remaining nodes.
					if(node.GetValue(column) == label[0]) 
					{
						string[] newLabel = new String[label.Length - 1];
						for(int index = 0; index < label.Length - 1; ++index)
							newLabel[index] = label[index + 1];
						ITreeViewTargetNode childSearch = this.FindNode(newLabel, node.Nodes, column);
						if(childSearch != null)
							return childSearch;
						continue;
					}
						
					// Otherwise, go through the node looking for some other match.
					ITreeViewTargetNode nestedSearch = FindNodeByTextRecursively(label, node.Nodes, column);
					if(nestedSearch != null)
						return nestedSearch;
				}
			}
			// We didn't find it in this sublist, return null.
			return null;
		}

		/// <summary>
		/// Performs the same search, using the named column.
		/// </summary>
		protected override ITreeViewTargetNode FindNodeByTextRecursively(string[] label, IList nodeList, string columnName) 
		{
			// If only 1 node is specified, just find it based on that nodes text
			// Just search for all of the nodes in the tree and add nodes with names that matches the input string
			if(label.Length == 1) 
			{
				foreach(ITreeViewTargetNode node in nodeList) 
				{
					if(node.GetValue(columnName) == label[0])
						return node;
					ITreeViewTargetNode childSearch = FindNodeByTextRecursively(label, node.Nodes, columnName);
					if(childSearch != null)
						return childSearch;
				}
			} 
			else 
			{
				// if multiple nodes are specified loop thru and find the parent node, then enter into it
				// to get the child specified in the array ...
				foreach(ITreeViewTargetNode node in nodeList) 
				{
					// If this node matches, then go through the children looking for a match to the remaining nodes.
					if(node.GetValue(columnName) == label[0]) 
					{
						string[] newLabel = new String[label.Length - 1];
						for(int index = 0; index < label.Length - 1; ++index)
							newLabel[index] = label[index + 1];
						ITreeViewTargetNode childSearch = this.FindNode(newLabel, node.Nodes, columnName);
						if(childSearch != null)
							return childSearch;
						continue;
					}
						
					// Otherwise, go through the node looking for some other match.
					ITreeViewTargetNode nestedSearch = FindNodeByTextRecursively(label, node.Nodes, columnName);
					if(nestedSearch != null)
						return nestedSearch;
				}
			}
			// We didn't find it in this sublist, return null.
			return null;
		}

		/// <summary>
		/// Returns the first node, parents before children, whose text matches the pattern anywhere
		/// within it, ignoring case.
		/// </summary>
		protected override ITreeViewTargetNode FindNodeByRegexRecursively(IList nodeList, string label) 
		{
			Regex regex;

			try 
			{
				// A new Regex is built on every recursive call, because only the pattern string is
				// passed down.
				regex = new Regex(label, RegexOptions.IgnoreCase);
			} 
			catch(Exception e) 
			{
				// An invalid pattern raises ArgumentOutOfRangeException, with parameter name
				// "regex" and the parse error as inner exception, before any node is visited.
				throw new ArgumentOutOfRangeException("regex", e, "The regex is not a valid regular expression.");
			}
			
			// Just search for all of the nodes in the tree and add nodes with names that matches the regular expression
			foreach(ITreeViewTargetNode node in nodeList) 
			{
				if(regex.IsMatch(node.Text))  
					return node;
				ITreeViewTargetNode childSearch = FindNodeByRegexRecursively(node.Nodes, label);
				if(childSearch != null)
					return childSearch;
			}
			return null;
		}
	}
}
