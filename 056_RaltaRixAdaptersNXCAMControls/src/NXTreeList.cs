/*
 * Resolves tree nodes by a path of labels, by one label anywhere in the tree, or by a regular
 * expression, over ITreeViewTargetNode lists whose children sit in Nodes. Each lookup has three
 * overloads that differ only in what is compared: node Text, the value at a column index, or the
 * value under a column name. FindNode walks a path anchored at the given list and passes paths
 * with an empty first segment to FindNodeByTextRecursively. That method finds the first segment at
 * any depth and passes the rest back to FindNode, so the two recurse into each other. Searches go
 * depth-first in list order and stop at the first hit, except FindAllNodesRecursively, which
 * collects every match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.NXCAM.Controls;

public class NXTreeList : TreeView
{
	/// <summary>
	/// Matches textArray[0] against the nodes of this level only, with
	/// Control.CompareWildcardString, then matches each later segment one level deeper. A node that
	/// matches but whose subtree fails to resolve the rest is passed over, and the loop tries its
	/// later siblings.
	/// </summary>
	protected override ITreeViewTargetNode FindNode(string[] textArray, IList nodeList)
	{
		ITreeViewTargetNode foundNode = null;
		// An empty leading segment turns the lookup from anchored into anywhere. For example, ["",
		// "Setup", "Drill"] becomes ["Setup", "Drill"]: a node whose text equals "Setup" is found
		// at any depth, and "Drill" is then resolved among its direct children.
		if (textArray[0] == string.Empty)
		{
			string[] remainingPath = new string[textArray.Length - 1];
			Array.Copy(textArray, 1, remainingPath, 0, textArray.Length - 1);
			return FindNodeByTextRecursively(remainingPath, nodeList);
		}
		foreach (ITreeViewTargetNode node in nodeList)
		{
			if (Control.CompareWildcardString(textArray[0], node.Text))
			{
				// The last segment has matched, so this node is the result; no deeper search is
				// made for it.
				if (textArray.Length == 1)
				{
					foundNode = node;
					break;
				}
				string[] remainingPath = new string[textArray.Length - 1];
				Array.Copy(textArray, 1, remainingPath, 0, textArray.Length - 1);
				foundNode = FindNode(remainingPath, node.Nodes);
				if (foundNode != null)
				{
					break;
				}
			}
		}
		return foundNode;
	}

	/// <summary>
	/// Same walk as the text overload, but compares node.GetValue(column), and the recursive calls
	/// keep the same column index.
	/// </summary>
	protected override ITreeViewTargetNode FindNode(string[] textArray, IList nodeList, int column)
	{
		ITreeViewTargetNode foundNode = null;
		if (textArray[0] == string.Empty)
		{
			string[] remainingPath = new string[textArray.Length - 1];
			Array.Copy(textArray, 1, remainingPath, 0, textArray.Length - 1);
			return FindNodeByTextRecursively(remainingPath, nodeList, column);
		}
		foreach (ITreeViewTargetNode node in nodeList)
		{
			if (Control.CompareWildcardString(textArray[0], node.GetValue(column)))
			{
				if (textArray.Length == 1)
				{
					foundNode = node;
					break;
				}
				string[] remainingPath = new string[textArray.Length - 1];
				Array.Copy(textArray, 1, remainingPath, 0, textArray.Length - 1);
				foundNode = FindNode(remainingPath, node.Nodes, column);
				if (foundNode != null)
				{
					break;
				}
			}
		}
		return foundNode;
	}

	/// <summary>
	/// Same walk again, comparing node.GetValue(columnName) at every level.
	/// </summary>
	protected override ITreeViewTargetNode FindNode(string[] textArray, IList nodeList, string columnName)
	{
		ITreeViewTargetNode foundNode = null;
		if (textArray[0] == string.Empty)
		{
			string[] remainingPath = new string[textArray.Length - 1];
			Array.Copy(textArray, 1, remainingPath, 0, textArray.Length - 1);
			return FindNodeByTextRecursively(remainingPath, nodeList, columnName);
		}
		foreach (ITreeViewTargetNode node in nodeList)
		{
			if (Control.CompareWildcardString(textArray[0], node.GetValue(columnName)))
			{
				if (textArray.Length == 1)
				{
					foundNode = node;
					break;
				}
				string[] remainingPath = new string[textArray.Length - 1];
				Array.Copy(textArray, 1, remainingPath, 0, textArray.Length - 1);
				foundNode = FindNode(remainingPath, node.Nodes, columnName);
				if (foundNode != null)
				{
					break;
				}
			}
		}
		return foundNode;
	}

	/// <summary>
	/// Appends to the caller's list rather than returning one, so matches from all depths gather in
	/// pre-order. A non-null regex takes precedence and label is then ignored; otherwise Text must
	/// equal label exactly. Children are searched whether or not their parent matched.
	/// </summary>
	protected override void FindAllNodesRecursively(string label, Regex regex, IList nodeList, List<ITreeViewTargetNode> matchedNodes)
	{
		foreach (ITreeViewTargetNode node in nodeList)
		{
			if (regex != null)
			{
				if (regex.IsMatch(node.Text))
				{
					matchedNodes.Add(node);
				}
			}
			else if (node.Text == label)
			{
				matchedNodes.Add(node);
			}
			FindAllNodesRecursively(label, regex, node.Nodes, matchedNodes);
		}
	}

	/// <summary>
	/// Unlike FindNode, this compares label[0] with plain string equality, not the wildcard
	/// compare.
	/// </summary>
	protected override ITreeViewTargetNode FindNodeByTextRecursively(string[] label, IList nodeList)
	{
		// With one label left, the first node in pre-order whose Text equals it is returned,
		// whatever its depth.
		if (label.Length == 1)
		{
			foreach (ITreeViewTargetNode node in nodeList)
			{
				if (node.Text == label[0])
				{
					return node;
				}
				ITreeViewTargetNode foundNode = FindNodeByTextRecursively(label, node.Nodes);
				if (foundNode != null)
				{
					return foundNode;
				}
			}
			return null;
		}
		foreach (ITreeViewTargetNode node in nodeList)
		{
			// Once a node matches the first label, the remaining labels must resolve directly
			// beneath it through FindNode. If they do not, the loop moves to the next sibling
			// without searching that node's descendants for another match of the first label.
			if (node.Text == label[0])
			{
				string[] remainingPath = new string[label.Length - 1];
				Array.Copy(label, 1, remainingPath, 0, label.Length - 1);
				ITreeViewTargetNode foundNode = FindNode(remainingPath, node.Nodes);
				if (foundNode != null)
				{
					return foundNode;
				}
			}
			else
			{
				ITreeViewTargetNode foundNode = FindNodeByTextRecursively(label, node.Nodes);
				if (foundNode != null)
				{
					return foundNode;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Column-index variant of the search above; FindNode is called with the same column.
	/// </summary>
	protected override ITreeViewTargetNode FindNodeByTextRecursively(string[] label, IList nodeList, int column)
	{
		if (label.Length == 1)
		{
			foreach (ITreeViewTargetNode node in nodeList)
			{
				if (node.GetValue(column) == label[0])
				{
					return node;
				}
				ITreeViewTargetNode foundNode = FindNodeByTextRecursively(label, node.Nodes, column);
				if (foundNode != null)
				{
					return foundNode;
				}
			}
			return null;
		}
		foreach (ITreeViewTargetNode node in nodeList)
		{
			if (node.GetValue(column) == label[0])
			{
				string[] remainingPath = new string[label.Length - 1];
				Array.Copy(label, 1, remainingPath, 0, label.Length - 1);
				ITreeViewTargetNode foundNode = FindNode(remainingPath, node.Nodes, column);
				if (foundNode != null)
				{
					return foundNode;
				}
			}
			else
			{
				ITreeViewTargetNode foundNode = FindNodeByTextRecursively(label, node.Nodes, column);
				if (foundNode != null)
				{
					return foundNode;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Column-name variant; the name is passed unchanged through both methods.
	/// </summary>
	protected override ITreeViewTargetNode FindNodeByTextRecursively(string[] label, IList nodeList, string columnName)
	{
		if (label.Length == 1)
		{
			foreach (ITreeViewTargetNode node in nodeList)
			{
				if (node.GetValue(columnName) == label[0])
				{
					return node;
				}
				ITreeViewTargetNode foundNode = FindNodeByTextRecursively(label, node.Nodes, columnName);
				if (foundNode != null)
				{
					return foundNode;
				}
			}
			return null;
		}
		foreach (ITreeViewTargetNode node in nodeList)
		{
			if (node.GetValue(columnName) == label[0])
			{
				string[] remainingPath = new string[label.Length - 1];
				Array.Copy(label, 1, remainingPath, 0, label.Length - 1);
				ITreeViewTargetNode foundNode = FindNode(remainingPath, node.Nodes, columnName);
				if (foundNode != null)
				{
					return foundNode;
				}
			}
			else
			{
				ITreeViewTargetNode foundNode = FindNodeByTextRecursively(label, node.Nodes, columnName);
				if (foundNode != null)
				{
					return foundNode;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first node in pre-order whose Text matches label as a case-insensitive pattern.
	/// The pattern is rebuilt from label on every recursive call.
	/// </summary>
	protected override ITreeViewTargetNode FindNodeByRegexRecursively(IList nodeList, string label)
	{
		Regex regex;
		try
		{
			regex = new Regex(label, RegexOptions.IgnoreCase);
		}
		catch (Exception ex)
		{
			// A pattern that fails to build is reported as ArgumentOutOfRangeException, with the
			// original exception as inner exception.
			throw new ArgumentOutOfRangeException("regex", ex, "The regex is not a valid regular expression.");
		}
		foreach (ITreeViewTargetNode node in nodeList)
		{
			if (regex.IsMatch(node.Text))
			{
				return node;
			}
			ITreeViewTargetNode foundNode = FindNodeByRegexRecursively(node.Nodes, label);
			if (foundNode != null)
			{
				return foundNode;
			}
		}
		return null;
	}
}
