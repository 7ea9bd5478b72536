using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.NXCAM.Controls;

public class NXTreeList : TreeView
{
	protected override ITreeViewTargetNode FindNode(string[] textArray, IList nodeList)
	{
		ITreeViewTargetNode iTreeViewTargetNode = null;
		if (textArray[0] == string.Empty)
		{
			string[] array = new string[textArray.Length - 1];
			Array.Copy(textArray, 1, array, 0, textArray.Length - 1);
			return FindNodeByTextRecursively(array, nodeList);
		}
		foreach (ITreeViewTargetNode node in nodeList)
		{
			if (Control.CompareWildcardString(textArray[0], node.Text))
			{
				if (textArray.Length == 1)
				{
					iTreeViewTargetNode = node;
					break;
				}
				string[] array2 = new string[textArray.Length - 1];
				Array.Copy(textArray, 1, array2, 0, textArray.Length - 1);
				iTreeViewTargetNode = FindNode(array2, node.Nodes);
				if (iTreeViewTargetNode != null)
				{
					break;
				}
			}
		}
		return iTreeViewTargetNode;
	}

	protected override ITreeViewTargetNode FindNode(string[] textArray, IList nodeList, int column)
	{
		ITreeViewTargetNode iTreeViewTargetNode = null;
		if (textArray[0] == string.Empty)
		{
			string[] array = new string[textArray.Length - 1];
			Array.Copy(textArray, 1, array, 0, textArray.Length - 1);
			return FindNodeByTextRecursively(array, nodeList, column);
		}
		foreach (ITreeViewTargetNode node in nodeList)
		{
			if (Control.CompareWildcardString(textArray[0], node.GetValue(column)))
			{
				if (textArray.Length == 1)
				{
					iTreeViewTargetNode = node;
					break;
				}
				string[] array2 = new string[textArray.Length - 1];
				Array.Copy(textArray, 1, array2, 0, textArray.Length - 1);
				iTreeViewTargetNode = FindNode(array2, node.Nodes, column);
				if (iTreeViewTargetNode != null)
				{
					break;
				}
			}
		}
		return iTreeViewTargetNode;
	}

	protected override ITreeViewTargetNode FindNode(string[] textArray, IList nodeList, string columnName)
	{
		ITreeViewTargetNode iTreeViewTargetNode = null;
		if (textArray[0] == string.Empty)
		{
			string[] array = new string[textArray.Length - 1];
			Array.Copy(textArray, 1, array, 0, textArray.Length - 1);
			return FindNodeByTextRecursively(array, nodeList, columnName);
		}
		foreach (ITreeViewTargetNode node in nodeList)
		{
			if (Control.CompareWildcardString(textArray[0], node.GetValue(columnName)))
			{
				if (textArray.Length == 1)
				{
					iTreeViewTargetNode = node;
					break;
				}
				string[] array2 = new string[textArray.Length - 1];
				Array.Copy(textArray, 1, array2, 0, textArray.Length - 1);
				iTreeViewTargetNode = FindNode(array2, node.Nodes, columnName);
				if (iTreeViewTargetNode != null)
				{
					break;
				}
			}
		}
		return iTreeViewTargetNode;
	}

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

	protected override ITreeViewTargetNode FindNodeByTextRecursively(string[] label, IList nodeList)
	{
		if (label.Length == 1)
		{
			foreach (ITreeViewTargetNode node in nodeList)
			{
				if (node.Text == label[0])
				{
					return node;
				}
				ITreeViewTargetNode iTreeViewTargetNode = FindNodeByTextRecursively(label, node.Nodes);
				if (iTreeViewTargetNode != null)
				{
					return iTreeViewTargetNode;
				}
			}
			return null;
		}
		foreach (ITreeViewTargetNode node2 in nodeList)
		{
			if (node2.Text == label[0])
			{
				string[] array = new string[label.Length - 1];
				Array.Copy(label, 1, array, 0, label.Length - 1);
				ITreeViewTargetNode iTreeViewTargetNode2 = FindNode(array, node2.Nodes);
				if (iTreeViewTargetNode2 != null)
				{
					return iTreeViewTargetNode2;
				}
			}
			else
			{
				ITreeViewTargetNode iTreeViewTargetNode3 = FindNodeByTextRecursively(label, node2.Nodes);
				if (iTreeViewTargetNode3 != null)
				{
					return iTreeViewTargetNode3;
				}
			}
		}
		return null;
	}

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
				ITreeViewTargetNode iTreeViewTargetNode = FindNodeByTextRecursively(label, node.Nodes, column);
				if (iTreeViewTargetNode != null)
				{
					return iTreeViewTargetNode;
				}
			}
			return null;
		}
		foreach (ITreeViewTargetNode node2 in nodeList)
		{
			if (node2.GetValue(column) == label[0])
			{
				string[] array = new string[label.Length - 1];
				Array.Copy(label, 1, array, 0, label.Length - 1);
				ITreeViewTargetNode iTreeViewTargetNode2 = FindNode(array, node2.Nodes, column);
				if (iTreeViewTargetNode2 != null)
				{
					return iTreeViewTargetNode2;
				}
			}
			else
			{
				ITreeViewTargetNode iTreeViewTargetNode3 = FindNodeByTextRecursively(label, node2.Nodes, column);
				if (iTreeViewTargetNode3 != null)
				{
					return iTreeViewTargetNode3;
				}
			}
		}
		return null;
	}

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
				ITreeViewTargetNode iTreeViewTargetNode = FindNodeByTextRecursively(label, node.Nodes, columnName);
				if (iTreeViewTargetNode != null)
				{
					return iTreeViewTargetNode;
				}
			}
			return null;
		}
		foreach (ITreeViewTargetNode node2 in nodeList)
		{
			if (node2.GetValue(columnName) == label[0])
			{
				string[] array = new string[label.Length - 1];
				Array.Copy(label, 1, array, 0, label.Length - 1);
				ITreeViewTargetNode iTreeViewTargetNode2 = FindNode(array, node2.Nodes, columnName);
				if (iTreeViewTargetNode2 != null)
				{
					return iTreeViewTargetNode2;
				}
			}
			else
			{
				ITreeViewTargetNode iTreeViewTargetNode3 = FindNodeByTextRecursively(label, node2.Nodes, columnName);
				if (iTreeViewTargetNode3 != null)
				{
					return iTreeViewTargetNode3;
				}
			}
		}
		return null;
	}

	protected override ITreeViewTargetNode FindNodeByRegexRecursively(IList nodeList, string label)
	{
		Regex regex;
		try
		{
			regex = new Regex(label, RegexOptions.IgnoreCase);
		}
		catch (Exception ex)
		{
			throw new ArgumentOutOfRangeException("regex", ex, "The regex is not a valid regular expression.");
		}
		foreach (ITreeViewTargetNode node in nodeList)
		{
			if (regex.IsMatch(node.Text))
			{
				return node;
			}
			ITreeViewTargetNode iTreeViewTargetNode = FindNodeByRegexRecursively(node.Nodes, label);
			if (iTreeViewTargetNode != null)
			{
				return iTreeViewTargetNode;
			}
		}
		return null;
	}
}
