#region Using directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;
using System.Xml.Serialization;
using RaltaRix.Diagnostics;

#endregion

namespace RaltaRix.Adapters.Controls
{
   /// <summary>
   /// Represents a TreeView control.
   /// </summary>
   [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.TreeView))]
   [DesignerCategory("Code")]
   [ToolboxItem(false)]
   public class TreeView : Control
   {
      #region Public Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="TreeView"/> class.
      /// </summary>
      public TreeView()
      {
      }

      #endregion Public Constructors

      #region Protected Fields

      /// <summary>
      /// Key for the click event.
      /// </summary>
      [EventName("NodeClicked")]
      protected static readonly object NodeClickedEvent = new object();

      /// <summary>
      /// Key for the double click event.
      /// </summary>
      [EventName("NodeDoubleClicked")]
      protected static readonly object NodeDoubleClickedEvent = new object();

      /// <summary>
      /// Key for the select event.
      /// </summary>
      [EventName("NodeSelected")]
      protected static readonly object NodeSelectedEvent = new object();

      #endregion Protected Fields

      #region Public Properties

      /// <summary>
      /// Gets the number of nodes in the tree.
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual int Count
      {
         get
         {
            ITreeViewTarget treeViewTarget = this.VerifyTreeViewTarget();
            return CountNodesRecursively(treeViewTarget.Nodes) - 1;
         }
      }

      /// <summary>
      /// Gets the root nodes.
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [MemberVisibility(MemberVisibilityLevel.Basic)]
      public virtual TreeNode[] Nodes
      {
         get
         {
            ITreeViewTarget treeViewTarget = this.VerifyTreeViewTarget();
            return CreateNodeArray(treeViewTarget.Nodes);
         }
      }

      /// <summary>
      /// Gets the character used for delimiting paths.
      /// </summary>
      [Browsable(true)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual char PathSeparator
      {
         get
         {
            return this.mPathSeparator;
         }
      }

      /// <summary>
      /// Gets the root node in the tree.
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual TreeNode RootNode
      {
         get
         {
            if (this.Nodes.Length > 0)
            {
               return this.Nodes[0];
            }
            else
            {
               return null;
            }
         }
      }

      /// <summary>
      /// Gets the selected node.
      /// </summary>
      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      [MemberVisibility(MemberVisibilityLevel.Basic)]
      public virtual TreeNode SelectedNode
      {
         get
         {
            ITreeViewTarget treeViewTarget = this.VerifyTreeViewTarget();
            ITreeViewTargetNode node = treeViewTarget.SelectedNode;

            if (node == null)
            {
               return null;
            }
            return new TreeNode(this, node);
         }
      }

      #endregion Public Properties

      #region Protected Properties

      /// <summary>
      /// Gets the tree view target.
      /// </summary>
      [Browsable(false)]
      [MemberVisibility(MemberVisibilityLevel.Intermediate)]
      protected virtual ITreeViewTarget TreeViewTarget
      {
         get
         {
            return this.Target as ITreeViewTarget;
         }
      }

      #endregion Protected Properties

      #region Public Methods

      /// <summary>
      /// Clicks a node in the tree view given a path to the node.  The path should be of the
      /// form 'Root/Child/Child/...'.
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="path">The path to the node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool ClickNode(string path)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNode(path);

         if (targetNode != null)
         {
            targetNode.PerformClick();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Clicks the first node in the tree whose text matches the given string.
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="text">The text to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool ClickNodeByText(string text)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByText(text);

         if (targetNode != null)
         {
            targetNode.PerformClick();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Clicks the first node in the tree that matches the given regular expressions.
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="regex">The regular expression to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool ClickNodeByRegex(string regex)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByRegex(regex);

         if (targetNode != null)
         {
            targetNode.PerformClick();
            returnValue = true;
         }
         return returnValue;
      }
      
      #region X/Y Coordinates Overloads
      
      /// <summary>
      /// Clicks a node in the tree view given a path to the node.
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="path">The path to the node.</param>
      /// <param name="x">The horizontal coordinate of where to click relative to top-left corner of node.</param>
      /// <param name="y">The vertical coordinate of where to click relative to top-left corner of node.</param>
      public virtual bool ClickNode(string path, int x, int y)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNode(path);

         if (targetNode != null)
         {
            targetNode.PerformClick(x, y);
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Clicks the first node in the tree whose text matches the given string.
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="text">The text to match.</param>
      /// <param name="x">The horizontal coordinate of where to click relative to top-left corner of node.</param>
      /// <param name="y">The vertical coordinate of where to click relative to top-left corner of node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool ClickNodeByText(string text, int x, int y)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByText(text);

         if (targetNode != null)
         {
            targetNode.PerformClick(x, y);
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Clicks the first node in the tree that matches the given regular expressions.
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="regex">The regular expression to match.</param>
      /// <param name="x">The horizontal coordinate of where to click relative to top-left corner of node.</param>
      /// <param name="y">The vertical coordinate of where to click relative to top-left corner of node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool ClickNodeByRegex(string regex, int x, int y)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByRegex(regex);

         if (targetNode != null)
         {
            targetNode.PerformClick(x, y);
            returnValue = true;
         }
         return returnValue;
      }

      #endregion
      
      /// <summary>
      /// Collapses all nodes in the tree.
      /// </summary>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual void CollapseAll()
      {
         ITreeViewTarget treeViewTarget = this.VerifyTreeViewTarget();
         treeViewTarget.CollapseAll();
      }

      /// <summary>
      /// Collapses the node in the tree corresponding to the given path.
      /// </summary>
      /// <returns>True if the node is collapsed, false otherwise.</returns>
      /// <param name="path">The path to the node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool CollapseNode(string path)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNode(path);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            targetNode.Collapse();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Collapses the first node in the tree whose text matches the given string.
      /// </summary>
      /// <returns>True if the collapse is successful, false otherwise.</returns>
      /// <param name="text">The text to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool CollapseNodeByText(string text)
      {
         bool returnValue = false;
         TreeNode targetNode = FindNodeByText(text);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            targetNode.Collapse();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Collapses the first node in the tree that matches the given regular expressions.
      /// </summary>
      /// <returns>True if the collapse is successful, false otherwise.</returns>
      /// <param name="regex">The regular expression to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool CollapseNodeByRegex(string regex)
      {
         bool returnValue = false;
         TreeNode targetNode = FindNodeByRegex(regex);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            targetNode.Collapse();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Double-clicks the tree node corresponding to the given path.
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="path">The path to the node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool DoubleClickNode(string path)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNode(path);

         if (targetNode != null)
         {
            targetNode.PerformDoubleClick();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Double-clicks the inner tree node corresponding to the given text.  
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="text">The text to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool DoubleClickNodeByText(string text)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByText(text);

         if (targetNode != null)
         {
            targetNode.PerformDoubleClick();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Double-clicks the tree node corresponding to the given regular expression.
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="regex">The regular expression to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool DoubleClickNodeByRegex(string regex)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByRegex(regex);

         if (targetNode != null)
         {
            targetNode.PerformDoubleClick();
            returnValue = true;
         }
         return returnValue;
      }
      
      #region X/Y Coordinates Overloads
      
      /// <summary>
      /// Double-clicks the tree node corresponding to the given path.
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="path">The path to the node.</param>
      /// <param name="x">The horizontal coordinate of where to click relative to top-left corner of node.</param>
      /// <param name="y">The vertical coordinate of where to click relative to top-left corner of node.</param>
      public virtual bool DoubleClickNode(string path, int x, int y)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNode(path);

         if (targetNode != null)
         {
            targetNode.PerformDoubleClick(x, y);
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Double-clicks the inner tree node corresponding to the given text.  
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="text">The text to match.</param>
      /// <param name="x">The horizontal coordinate of where to click relative to top-left corner of node.</param>
      /// <param name="y">The vertical coordinate of where to click relative to top-left corner of node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool DoubleClickNodeByText(string text, int x, int y)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByText(text);

         if (targetNode != null)
         {
            targetNode.PerformDoubleClick(x, y);
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Double-clicks the tree node corresponding to the given regular expression.
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="regex">The regular expression to match.</param>
      /// <param name="x">The horizontal coordinate of where to click relative to top-left corner of node.</param>
      /// <param name="y">The vertical coordinate of where to click relative to top-left corner of node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool DoubleClickNodeByRegex(string regex, int x, int y)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByRegex(regex);

         if (targetNode != null)
         {
            targetNode.PerformDoubleClick(x, y);
            returnValue = true;
         }
         return returnValue;
      }

      #endregion

      /// <summary>
      /// Right-clicks the tree node corresponding to the given path.
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="path">The path to the node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool RightClickNode(string path)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNode(path);

         if (targetNode != null)
         {
            targetNode.PerformRightClick();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Right-clicks the inner tree node corresponding to the given text.  
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="text">The text to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool RightClickNodeByText(string text)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByText(text);

         if (targetNode != null)
         {
            targetNode.PerformRightClick();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Right-clicks the tree node corresponding to the given regular expression.
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="regex">The regular expression to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool RightClickNodeByRegex(string regex)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByRegex(regex);

         if (targetNode != null)
         {
            targetNode.PerformRightClick();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Scrolls tree view node to be visible at the given path without expanding. 
      /// The path should be of the form 'Root/Child/Child/...'
      /// </summary>
      /// <returns>Always false.</returns>
      /// <param name="path">The path to the node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool EnsureVisible(string path)
      {
         bool returnValue = false;
         TreeNode targetNode = FindNode(path);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            returnValue = false;
         }
         return returnValue;
      }

      /// <summary>
      /// Expands all nodes in the tree.
      /// </summary>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual void ExpandAll()
      {
         ITreeViewTarget treeViewTarget = this.VerifyTreeViewTarget();
         treeViewTarget.ExpandAll();
      }

      /// <summary>
      /// Expands all nodes in the tree, waiting up to the given timeout.
      /// </summary>
      /// <param name="timeout">The timeout to wait.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual void ExpandAll(int timeout)
      {
         ITreeViewTarget treeViewTarget = this.VerifyTreeViewTarget();
         treeViewTarget.ExpandAllSync(timeout);
      }

      /// <summary>
      /// Opens the entire tree.
      /// </summary>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual void ExpandAllSynchronous()
      {
         ITreeViewTarget treeViewTarget = this.VerifyTreeViewTarget();
         treeViewTarget.ExpandAllSync(TreeView.defaultTimeoutExpandAll);
      }

      /// <summary>
      /// Expands the node in the tree corresponding to the given path.
      /// </summary>
      /// <returns>True if the node is expanded, false otherwise.</returns>
      /// <param name="path">The path to the node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool ExpandNode(string path)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNode(path);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            targetNode.Expand();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Expands the node in the tree corresponding to the given path.
      /// </summary>
      /// <returns>True if the node is expanded, false otherwise.</returns>
      /// <param name="path">The path to the node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool ExpandNodeSynchronous(string path)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNode(path);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            targetNode.Expand(TreeView.defaultTimeoutExpandNode);
            returnValue = true;
         }
         return returnValue;
      }


      /// <summary>
      /// Expands the first node in the tree whose text matches the given string.
      /// </summary>
      /// <returns>True if the expansion is successful, false otherwise.</returns>
      /// <param name="text">The text to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool ExpandNodeByText(string text)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByText(text);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            targetNode.Expand();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Expands the first node in the tree that matches the given regular expressions.
      /// </summary>
      /// <returns>True if the expansion is successful, false otherwise.</returns>
      /// <param name="regex">The regular expression to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool ExpandNodeByRegex(string regex)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByRegex(regex);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            targetNode.Expand();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Finds the node in the tree view given a path to the node.  
      /// The path should be of the form 'Root/Child/Child/...' or just 'Child/Child'.
      /// </summary>
      /// <returns>The node at the path, or null if no node exists there.</returns>
      /// <param name="path">The path to the node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual TreeNode FindNode(string path)
      {
         ITreeViewTarget treeViewTarget = this.VerifyTreeViewTarget();
         ITreeViewTargetNode returnValue = null;
         
         path = path.Replace('\\', this.mPathSeparator);
         string[] segments = path.Split(this.mPathSeparator);
         IList nodes = treeViewTarget.Nodes;

         if (segments.Length > 0)
         {
            // If the 'nodePath' begins with "/", skip the first segment
            if (segments[0] == string.Empty)
            {
               string[] newSegments = new string[segments.Length-1];
               for (int i = 0; i < segments.Length-1; i++)
               {
                  newSegments[i] = segments[i+1];
               }

               returnValue = this.FindNode(newSegments, nodes);
            }
            else
            {
               returnValue = this.FindNode(segments, nodes);
            }
         }

         if (returnValue == null)
         {
            return null;
         }

         return new TreeNode(this, returnValue);
      }

      /// <summary>
      /// Finds the first node in the tree whose text matches the given string.
      /// </summary>
      /// <returns>The first node whose text matches the given string, or null if no such node exists.</returns>
      /// <param name="text">The text to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual TreeNode FindNodeByText(string text)
      {
         ITreeViewTarget treeViewTarget = this.VerifyTreeViewTarget();
         IList nodes = new System.Collections.Generic.List<ITreeViewTargetNode>(treeViewTarget.Nodes.Count);
         foreach (ITreeViewTargetNode node in treeViewTarget.Nodes)
         {
            nodes.Add(node);
         }

         ITreeViewTargetNode returnValue = this.FindNodeByTextRecursively(new string[] { text }, nodes);
         if (returnValue != null)
         {
            return new TreeNode(this, returnValue);
         }
         else
         {
            return null;
         }
      }

      /// <summary>
      /// Finds the first node in the tree whose text matches the given string for the given column.
      /// </summary>
      /// <returns>The first node whose text matches the given string, or null if no such node exists.</returns>
      /// <param name="text">The text to match.</param>
      /// <param name="column">The index of the column where the value is shown.</param>
      public virtual TreeNode FindNodeByText(string text, int column)
      {
         ITreeViewTarget treeViewTarget = this.VerifyTreeViewTarget();
         IList nodes = new System.Collections.Generic.List<ITreeViewTargetNode>(treeViewTarget.Nodes.Count);
         foreach (ITreeViewTargetNode node in treeViewTarget.Nodes)
         {
            nodes.Add(node);
         }

         ITreeViewTargetNode returnValue = this.FindNodeByTextRecursively(new string[] { text }, nodes, column);
         if (returnValue != null)
         {
            return new TreeNode(this, returnValue);
         }
         else
         {
            return null;
         }
      }

      /// <summary>
      /// Finds the first node in the tree whose text matches the given string for the given column.
      /// </summary>
      /// <returns>The first node whose text matches the given string, or null if no such node exists.</returns>
      /// <param name="text">The text to match.</param>
      /// <param name="columnName">The name of the referencing column.</param>
      public virtual TreeNode FindNodeByText(string text, string columnName)
      {
         ITreeViewTarget treeViewTarget = this.VerifyTreeViewTarget();
         IList nodes = new System.Collections.Generic.List<ITreeViewTargetNode>(treeViewTarget.Nodes.Count);
         foreach (ITreeViewTargetNode node in treeViewTarget.Nodes)
         {
            nodes.Add(node);
         }

         ITreeViewTargetNode returnValue = this.FindNodeByTextRecursively(new string[] { text }, nodes, columnName);
         if (returnValue != null)
         {
            return new TreeNode(this, returnValue);
         }
         else
         {
            return null;
         }
      }

      /// <summary>
      /// Finds the first node in the tree that matches the given regular expressions.
      /// </summary>
      /// <returns>The first node whose text matches the given string, or null if no such node exists.</returns>
      /// <param name="regex">The regular expression to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual TreeNode FindNodeByRegex(string regex)
      {
         ITreeViewTarget treeViewTarget = this.VerifyTreeViewTarget();
         IList nodes = treeViewTarget.Nodes;
         ITreeViewTargetNode returnValue = this.FindNodeByRegexRecursively(nodes, regex);

         if (returnValue != null)
         {
            return new TreeNode(this, returnValue);
         }
         else
         {
            return null;
         }
      }

      /// <summary>
      /// Gets the text of a top-level TreeNode by index zero based.  If no such node
      /// exists, this method returns string.empty.
      /// </summary>
      /// <returns>The root item text by index.</returns>
      /// <param name="index">The zero-based index of the item to be retrieved.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual string GetRootItemTextByIndex(int index)
      {
         if (index >= 0 && index < this.Nodes.Length)
         {
            return this.Nodes[index].Text;
         }
         else
         {
            return string.Empty;
         }
      }

      /// <summary>
      /// Selects the node in the tree corresponding to the given path.
      /// </summary>
      /// <returns>True if the node is selected, false otherwise.</returns>
      /// <param name="path">The path to the node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool SelectNode(string path)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNode(path);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            targetNode.Select();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Selects the first node in the tree whose text matches the given string.
      /// </summary>
      /// <returns>True if the selection is successful, false otherwise.</returns>
      /// <param name="text">The text to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool SelectNodeByText(string text)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByText(text);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            targetNode.Select();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Selects the first node in the tree that matches the given regular expressions.
      /// </summary>
      /// <returns>True if the selection is successful, false otherwise.</returns>
      /// <param name="regex">The regular expression to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool SelectNodeByRegex(string regex)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByRegex(regex);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            targetNode.Select();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Clicks the icon of the node corresponding to the given path.
      /// </summary>
      /// <returns>True if the node was found, false otherwise.</returns>
      /// <param name="path">The path to the node.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool ClickIcon(string path)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNode(path);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            targetNode.CheckNode();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Clicks the icon of the first node whose text matches the given string.
      /// </summary>
      /// <returns>True if the node was found, false otherwise.</returns>
      /// <param name="text">The text to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      [Description("Click the first node in the tree matching the given text string.")]
      public virtual bool ClickIconByText(string text)
      {
         bool returnValue = false;
         TreeNode targetNode = this.FindNodeByText(text);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            targetNode.CheckNode();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Clicks the icons of all nodes whose text matches the given string.
      /// </summary>
      /// <returns>True if any node was found, false otherwise.</returns>
      /// <param name="text">The text to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      [Description("Click all nodes in the tree matching the given text string.")]
      public virtual bool ClickAllIconsByText(string text)
      {
         return ClickAllIcons(text, null);
      }


      /// <summary>
      /// Clicks the icons of all nodes whose text matches the given regular expression.
      /// </summary>
      /// <returns>True if any node was found, false otherwise.</returns>
      /// <param name="expression">The regular expression to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      [Description("Click all nodes in the tree matching the given RegEx.")]
      public virtual bool ClickAllIconsByRegex(string expression)
      {
         try
         {
            Regex regex = new Regex(expression, RegexOptions.IgnoreCase);
            return ClickAllIcons(expression, regex);
         }
         catch (Exception e)
         {
            throw new ArgumentOutOfRangeException("regex", e, "The regex is not a valid regular expression.");
         }
      }

      /// <summary>
      /// Clicks the icon of the first node whose text matches the given regular expression.
      /// </summary>
      /// <returns>True if the node was found, false otherwise.</returns>
      /// <param name="expression">The regular expression to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      [Description("Click the first node in the tree matching the given RegEx.")]
      public virtual bool ClickIconByRegex(string expression)
      {
         bool returnValue = false;
         TreeNode targetNode = FindNodeByRegex(expression);

         if (targetNode != null)
         {
            targetNode.EnsureVisible();
            targetNode.CheckNode();
            returnValue = true;
         }
         return returnValue;
      }

      /// <summary>
      /// Selects a root TreeNode based on its index.  If no such node exists,
      /// this method returns false.
      /// </summary>
      /// <returns>True if the mouse-click is successful, false otherwise.</returns>
      /// <param name="index">The index of the root item to select.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      public virtual bool SelectRootItemByIndex(int index)
      {
         if (index >= 0 && index < this.Nodes.Length)
         {
            this.Nodes[index].EnsureVisible();
            this.Nodes[index].Select();
            return true;
         }
         return false;
      }

      /// <summary>
      /// This method is redefined and used for type safety
      /// </summary>
      /// <returns>The tree view target.</returns>
      [MemberVisibility(MemberVisibilityLevel.Intermediate)]
      [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
      public virtual ITreeViewTarget VerifyTreeViewTarget()
      {
         return this.VerifyTarget() as ITreeViewTarget;
      }

      /// <summary>
      /// Gets the state of the first node matching the given path string..
      /// </summary>
      /// <returns>The state of the node.</returns>
      /// <param name="path">The path string to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      [Description("Gets checked state of the first node in the tree matching the given path string.")]
      public virtual int GetNodeCheckedState(string path)
      {
         TreeNode targetNode = this.FindNode(path);

         if (targetNode != null)
         {
            return targetNode.GetNodeCheckedState();
         }
         else
         {
            return -1;
         }
      }

      /// <summary>
      /// Gets the state of the first node matching the given text string.
      /// </summary>
      /// <returns>The state of the node.</returns>
      /// <param name="text">The text string to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      [Description("Gets checked state of the first node in the tree matching the given text string.")]
      public virtual int GetNodeCheckedStateByText(string text)
      {
         TreeNode targetNode = this.FindNodeByText(text);

         if (targetNode != null)
         {
            return targetNode.GetNodeCheckedState();
         }
         else
         {
            return -1;
         }
      }

      /// <summary>
      /// Gets the state of the first node matching the given expression.
      /// </summary>
      /// <returns>The state of the node.</returns>
      /// <param name="expression">The expression to match.</param>
      [MemberVisibility(MemberVisibilityLevel.Advanced)]
      [Description("Gets checked state of the first node in the tree matching the given RegEx.")]
      public virtual int GetNodeCheckedStateByRegex(string expression)
      {
         TreeNode targetNode = FindNodeByRegex(expression);

         if (targetNode != null)
         {
            return targetNode.GetNodeCheckedState();
         }
         else
         {
            return -1;
         }
      }

      #endregion Public Methods

      #region Protected Methods

      /// <summary>
      /// Creates a node array from an IList.
      /// </summary>
      /// <returns>An array of TreeNodes.</returns>
      /// <param name="targets">An IList of ITreeViewTargetNodes.</param>
      protected internal virtual TreeNode[] CreateNodeArray(IList targets)
      {
         TreeNode[] returnValue = new TreeNode[targets.Count];
         for (int i = 0; i < targets.Count; i++)
         {
            returnValue[i] = new TreeNode(this, (ITreeViewTargetNode)targets[i]);
         }
         return returnValue;
      }

      /// <summary>
      /// Gets the allowed type of the target.
      /// </summary>
      /// <returns>The allowed type of the target.</returns>
      protected override Type GetAllowedTargetType()
      {
         return typeof(ITreeViewTarget);
      }

      /// <summary>
      /// Registers to events on the underlying target.
      /// </summary>
      protected override void RegisterEvents()
      {
         base.RegisterEvents();

         EventHandlerList eventHandlers = this.Events;

         if (eventHandlers[NodeClickedEvent] != null)
         {
            this.TreeViewTarget.NodeClicked += OnNodeClicked;
         }
         if (eventHandlers[NodeDoubleClickedEvent] != null)
         {
            this.TreeViewTarget.NodeDoubleClicked += OnNodeDoubleClicked;
         }
         if (eventHandlers[NodeSelectedEvent] != null)
         {
            this.TreeViewTarget.NodeSelected += OnNodeSelected;
         }
      }

      /// <summary>
      /// Unregisters from events on the underlying target.
      /// </summary>
      protected override void UnregisterEvents()
      {
         base.UnregisterEvents();

         EventHandlerList eventHandlers = this.Events;

         if (eventHandlers[NodeClickedEvent] != null)
         {
            this.TreeViewTarget.NodeClicked -= OnNodeClicked;
         }
         if (eventHandlers[NodeDoubleClickedEvent] != null)
         {
            this.TreeViewTarget.NodeDoubleClicked -= OnNodeDoubleClicked;
         }
         if (eventHandlers[NodeSelectedEvent] != null)
         {
            this.TreeViewTarget.NodeSelected -= OnNodeSelected;
         }
      }

      /// <summary>
      /// Raises the <see cref="NodeClicked"/> event
      /// </summary>
      protected virtual void OnNodeClicked(object sender, TreeViewTargetEventArgs args)
      {
         base.FireEventAsynchronously(TreeView.NodeClickedEvent, new TreeViewEventArgs(new TreeNode(this, args.Node)));
      }

      /// <summary>
      /// Raises the <see cref="NodeDoubleClicked"/> event
      /// </summary>
      protected virtual void OnNodeDoubleClicked(object sender, TreeViewTargetEventArgs args)
      {
         base.FireEventAsynchronously(TreeView.NodeDoubleClickedEvent, new TreeViewEventArgs(new TreeNode(this, args.Node)));
      }

      /// <summary>
      /// Raises the <see cref="NodeSelected"/> event
      /// </summary>
      protected virtual void OnNodeSelected(object sender, TreeViewTargetEventArgs args)
      {
         base.FireEventAsynchronously(TreeView.NodeSelectedEvent, new TreeViewEventArgs(new TreeNode(this, args.Node)));
      }

      /// <summary>
      /// Clicks the icons of all nodes which match the given text or regular expression.
      /// </summary>
      /// <returns>True if any node was found, false otherwise.</returns>
      /// <param name="text">The text to match.</param>
      /// <param name="regex">The regular expression to match.</param>
      private bool ClickAllIcons(string text, Regex regex)
      {
         bool returnValue = false;
         ITreeViewTarget treeViewTarget = this.VerifyTreeViewTarget();

         IList nodes = new System.Collections.Generic.List<ITreeViewTargetNode>(treeViewTarget.Nodes.Count);
         foreach (ITreeViewTargetNode node in treeViewTarget.Nodes)
         {
            nodes.Add(node);
         }

         System.Collections.Generic.List<ITreeViewTargetNode> matchedNodes = new System.Collections.Generic.List<ITreeViewTargetNode>();
         this.FindAllNodesRecursively(text, regex, nodes, matchedNodes);

         foreach (ITreeViewTargetNode node in matchedNodes)
         {
            if (node != null)
            {
               TreeNode treeNode = new TreeNode(this, node);
               treeNode.EnsureVisible();
               treeNode.CheckNode();
               returnValue = true;
            }
         }
         return returnValue;
      }

      /// <summary>Finds the node.</summary>
      /// <returns>The node.</returns>
      /// <param name="textArray">The text array.</param>
      /// <param name="nodeList">The node list.</param>
      protected virtual ITreeViewTargetNode FindNode(string[] textArray, IList nodeList)
      {
         ITreeViewTargetNode result = null;

         // Parse out the leading "" if any, and search again
         if (textArray[0] == string.Empty)
         {
            string[] newSegments = new string[textArray.Length - 1];
            for (int i = 0; i < textArray.Length - 1; i++)
            {
               newSegments[i] = textArray[i + 1];
            }

            return newSegments.Length == 0 ? null : this.FindNodeByTextRecursively(newSegments, nodeList);
         }

         foreach (ITreeViewTargetNode node in nodeList)
         {
            if (Control.CompareWildcardString(textArray[0], node.Text))
            {
               if (textArray.Length == 1)
               {
                  result = node;
                  return result;
               }

               string[] remainingText = new string[textArray.Length - 1];
               for (int i = 0; i < textArray.Length - 1; i++)
               {
                  remainingText[i] = textArray[i + 1];
               }

               bool nodesExpanded = !node.IsExpanded && node.Nodes.Count == 0;
               if (nodesExpanded)
               {
                  node.Expand();
               }

               result = this.FindNode(remainingText, node.Nodes);
               if (result != null)
               {
                  return result;
               }

               if (nodesExpanded)
               {
                  node.Collapse();
               }
            }
         }

         return null;
      }

      /// <summary>Finds the node.</summary>
      /// <returns>The node.</returns>
      /// <param name="textArray">The text array.</param>
      /// <param name="nodeList">The node list.</param>
      /// <param name="column">The index of the column.</param>
      protected virtual ITreeViewTargetNode FindNode(string[] textArray, IList nodeList, int column)
      {
         ITreeViewTargetNode result = null;

         // Parse out the leading "" if any, and search again
         if (textArray[0] == string.Empty)
         {
            string[] newSegments = new string[textArray.Length - 1];
            for (int i = 0; i < textArray.Length - 1; i++)
            {
               newSegments[i] = textArray[i + 1];
            }

            return newSegments.Length == 0 ? null : this.FindNodeByTextRecursively(newSegments, nodeList, column);
         }

         foreach (ITreeViewTargetNode node in nodeList)
         {
            if (Control.CompareWildcardString(textArray[0], node.GetValue(column)))
            {
               if (textArray.Length == 1)
               {
                  result = node;
                  return result;
               }

               string[] remainingText = new string[textArray.Length - 1];
               for (int i = 0; i < textArray.Length - 1; i++)
               {
                  remainingText[i] = textArray[i + 1];
               }

               bool nodesExpanded = !node.IsExpanded && node.Nodes.Count == 0;
               if (nodesExpanded)
               {
                  node.Expand();
               }

               result = this.FindNode(remainingText, node.Nodes, column);
               if (result != null)
               {
                  return result;
               }

               if (nodesExpanded)
               {
                  node.Collapse();
               }
            }
         }

         return null;
      }

      /// <summary>Finds the node.</summary>
      /// <returns>The node.</returns>
      /// <param name="textArray">The text array.</param>
      /// <param name="nodeList">The node list.</param>
      /// <param name="columnName">The name of the column.</param>
      protected virtual ITreeViewTargetNode FindNode(string[] textArray, IList nodeList, string columnName)
      {
         ITreeViewTargetNode result = null;

         // Parse out the leading "" if any, and search again
         if (textArray[0] == string.Empty)
         {
            string[] newSegments = new string[textArray.Length - 1];
            for (int i = 0; i < textArray.Length - 1; i++)
            {
               newSegments[i] = textArray[i + 1];
            }

            return newSegments.Length == 0 ? null : this.FindNodeByTextRecursively(newSegments, nodeList, columnName);
         }

         foreach (ITreeViewTargetNode node in nodeList)
         {
            if (Control.CompareWildcardString(textArray[0], node.GetValue(columnName)))
            {
               if (textArray.Length == 1)
               {
                  result = node;
                  return result;
               }

               string[] remainingText = new string[textArray.Length - 1];
               for (int i = 0; i < textArray.Length - 1; i++)
               {
                  remainingText[i] = textArray[i + 1];
               }

               bool nodesExpanded = !node.IsExpanded && node.Nodes.Count == 0;
               if (nodesExpanded)
               {
                  node.Expand();
               }

               result = this.FindNode(remainingText, node.Nodes, columnName);
               if (result != null)
               {
                  return result;
               }

               if (nodesExpanded)
               {
                  node.Collapse();
               }
            }
         }

         return null;
      }

      /// <summary>Recursively iterate through a list of nodes collecting all that match the given label or regex</summary>
      /// <param name="label">The label.</param>
      /// <param name="regex">The regex.</param>
      /// <param name="nodeList">The node list.</param>
      /// <param name="matchedNodes">The matched nodes.</param>
      protected virtual void FindAllNodesRecursively(string label, Regex regex, IList nodeList, System.Collections.Generic.List<ITreeViewTargetNode> matchedNodes)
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
            else
            {
               if (node.Text == label)
               {
                  matchedNodes.Add(node);
               }
            }

            bool nodeWasExpanded = node.IsExpanded;
            bool nodesNeedToBeExpanded = !node.IsExpanded && node.Nodes.Count == 0;
            if (nodesNeedToBeExpanded)
            {
               node.Expand();
            }

            this.FindAllNodesRecursively(label, regex, node.Nodes, matchedNodes);

            if (nodesNeedToBeExpanded || (node.IsExpanded && !nodeWasExpanded))
            {
               node.Collapse();
            }
         }
      }

      /// <summary>Finds the node by text recursively.</summary>
      /// <returns>The node by text recursively.</returns>
      /// <param name="label">The label.</param>
      /// <param name="nodeList">The node list.</param>
      protected virtual ITreeViewTargetNode FindNodeByTextRecursively(string[] label, IList nodeList)
      {
         ITreeViewTargetNode result = null;

         if (label.Length == 1)
         {
            foreach (ITreeViewTargetNode node in nodeList)
            {
               if (node.Text == label[0])
               {
                  result = node;
                  return result;
               }

               bool nodeWasExpanded = node.IsExpanded;
               bool nodesNeedToBeExpanded = !node.IsExpanded && node.Nodes.Count == 0;
               if (nodesNeedToBeExpanded)
               {
                  node.Expand();
               }

               ITreeViewTargetNode searchResult = this.FindNodeByTextRecursively(label, node.Nodes);
               if (searchResult != null)
               {
                  result = searchResult;
                  return result;
               }

               if (nodesNeedToBeExpanded || (node.IsExpanded && !nodeWasExpanded))
               {
                  node.Collapse();
               }
            }

            return null;
         }
         else
         {
            foreach (ITreeViewTargetNode node in nodeList)
            {
               bool nodesNeedToBeExpanded = !node.IsExpanded && node.Nodes.Count == 0;
               if (nodesNeedToBeExpanded)
               {
                  node.Expand();
               }

               if (node.Text == label[0])
               {
                  string[] newLabel = new string[label.Length - 1];
                  for (int i = 0; i < label.Length - 1; i++)
                  {
                     newLabel[i] = label[i + 1];
                  }

                  ITreeViewTargetNode searchResult = this.FindNode(newLabel, node.Nodes);

                  if (searchResult != null)
                  {
                     result = searchResult;
                     return result;
                  }
               }
               else
               {
                  ITreeViewTargetNode searchResult = this.FindNodeByTextRecursively(label, node.Nodes);

                  if (searchResult != null)
                  {
                     result = searchResult;
                     return result;
                  }
               }

               if (nodesNeedToBeExpanded)
               {
                  node.Collapse();
               }
            }

            return null;
         }
      }

      /// <summary>Finds the node by text recursively.</summary>
      /// <returns>The node by text recursively.</returns>
      /// <param name="label">The label.</param>
      /// <param name="nodeList">The node list.</param>
      /// <param name="column">The index.</param>
      protected virtual ITreeViewTargetNode FindNodeByTextRecursively(string[] label, IList nodeList, int column)
      {
         ITreeViewTargetNode result = null;

         if (label.Length == 1)
         {
            foreach (ITreeViewTargetNode node in nodeList)
            {
               if (node.GetValue(column) == label[0])
               {
                  result = node;
                  return result;
               }

               bool nodeWasExpanded = node.IsExpanded;
               bool nodesNeedToBeExpanded = !node.IsExpanded && node.Nodes.Count == 0;
               if (nodesNeedToBeExpanded)
               {
                  node.Expand();
               }

               ITreeViewTargetNode searchResult = this.FindNodeByTextRecursively(label, node.Nodes, column);
               if (searchResult != null)
               {
                  result = searchResult;
                  return result;
               }

               if (nodesNeedToBeExpanded || (node.IsExpanded && !nodeWasExpanded))
               {
                  node.Collapse();
               }
            }
            return null;
         }
         else
         {
            foreach (ITreeViewTargetNode node in nodeList)
            {
               bool nodesNeedToBeExpanded = !node.IsExpanded && node.Nodes.Count == 0;
               if (nodesNeedToBeExpanded)
               {
                  node.Expand();
               }

               if (node.GetValue(column) == label[0])
               {
                  string[] newLabel = new string[label.Length - 1];
                  for (int i = 0; i < label.Length - 1; i++)
                  {
                     newLabel[i] = label[i + 1];
                  }

                  ITreeViewTargetNode searchResult = this.FindNode(newLabel, node.Nodes, column);

                  if (searchResult != null)
                  {
                     result = searchResult;
                     return result;
                  }
               }
               else
               {
                  ITreeViewTargetNode searchResult = this.FindNodeByTextRecursively(label, node.Nodes, column);

                  if (searchResult != null)
                  {
                     result = searchResult;
                     return result;
                  }
               }

               if (nodesNeedToBeExpanded)
               {
                  node.Collapse();
               }
            }

            return null;
         }
      }

      /// <summary>Finds the node by text recursively.</summary>
      /// <returns>The node by text recursively.</returns>
      /// <param name="label">The label.</param>
      /// <param name="nodeList">The node list.</param>
      /// <param name="columnName">The name of the column.</param>
      protected virtual ITreeViewTargetNode FindNodeByTextRecursively(string[] label, IList nodeList, string columnName)
      {
         ITreeViewTargetNode result = null;

         if (label.Length == 1)
         {
            foreach (ITreeViewTargetNode node in nodeList)
            {
               if (node.GetValue(columnName) == label[0])
               {
                  result = node;
                  return result;
               }

               bool nodeWasExpanded = node.IsExpanded;
               bool nodesNeedToBeExpanded = !node.IsExpanded && node.Nodes.Count == 0;
               if (nodesNeedToBeExpanded)
               {
                  node.Expand();
               }

               ITreeViewTargetNode searchResult = this.FindNodeByTextRecursively(label, node.Nodes, columnName);
               if (searchResult != null)
               {
                  result = searchResult;
                  return result;
               }

               if (nodesNeedToBeExpanded || (node.IsExpanded && !nodeWasExpanded))
               {
                  node.Collapse();
               }
            }
            return null;
         }
         else
         {
            foreach (ITreeViewTargetNode node in nodeList)
            {
               bool nodesNeedToBeExpanded = !node.IsExpanded && node.Nodes.Count == 0;
               if (nodesNeedToBeExpanded)
               {
                  node.Expand();
               }

               if (node.GetValue(columnName) == label[0])
               {
                  string[] newLabel = new string[label.Length - 1];
                  for (int i = 0; i < label.Length - 1; i++)
                  {
                     newLabel[i] = label[i + 1];
                  }

                  ITreeViewTargetNode searchResult = this.FindNode(newLabel, node.Nodes, columnName);

                  if (searchResult != null)
                  {
                     result = searchResult;
                     return result;
                  }
               }
               else
               {
                  ITreeViewTargetNode searchResult = this.FindNodeByTextRecursively(label, node.Nodes, columnName);

                  if (searchResult != null)
                  {
                     result = searchResult;
                     return result;
                  }
               }

               if (nodesNeedToBeExpanded)
               {
                  node.Collapse();
               }
            }

            return null;
         }
      }

      /// <summary>Finds the node by regex recursively.</summary>
      /// <returns>The node by regex recursively.</returns>
      /// <param name="nodeList">The node list.</param>
      /// <param name="label">The label.</param>
      protected virtual ITreeViewTargetNode FindNodeByRegexRecursively(IList nodeList, string label)
      {
         Regex regex;
         try
         {
            regex = new Regex(label, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
         }
         catch (Exception e)
         {
            throw new ArgumentOutOfRangeException("regex", e, "The regex is not a valid regular expression.");
         }

         foreach (ITreeViewTargetNode node in nodeList)
         {
            if (regex.IsMatch(node.Text))
            {
               return node;
            }

            bool nodesNeedToBeExpanded = !node.IsExpanded && node.Nodes.Count == 0;
            if (nodesNeedToBeExpanded)
            {
               node.Expand();
            }

            ITreeViewTargetNode result = this.FindNodeByRegexRecursively(node.Nodes, label);
            if (result != null)
            {
               return result;
            }

            if (nodesNeedToBeExpanded)
            {
               node.Collapse();
            }
         }

         return null;
      }

      #endregion Protected Methods

      #region Events & Delegates

      /// <summary>
      /// Occurs when a <see cref="TreeView"/> node is clicked.
      /// </summary>
      [ExpeditorPropertyDefinition("NodeClick",
         ValueSource.EventArgs,
         "Node.FullPath",
         ValueSetTechnique.Method,
         "ClickNode")]
      public event TreeViewEventHandler NodeClicked
      {
         add
         {
            this.AddEventHandler(TreeView.NodeClickedEvent, value, delegate
            {
               this.TreeViewTarget.NodeClicked += this.OnNodeClicked;
            });
         }
         remove
         {
            this.RemoveEventHandler(TreeView.NodeClickedEvent, value, delegate
            {
               this.TreeViewTarget.NodeClicked -= this.OnNodeClicked;
            });
         }
      }

      /// <summary>
      /// Occurs when a <see cref="TreeView"/> node is double-clicked.
      /// </summary>
      [ExpeditorPropertyDefinition("NodeDoubleClick",
         ValueSource.EventArgs,
         "Node.FullPath",
         ValueSetTechnique.Method,
         "DoubleClickNode")]
      public event TreeViewEventHandler NodeDoubleClicked
      {
         add
         {
            this.AddEventHandler(TreeView.NodeDoubleClickedEvent, value, delegate
            {
               this.TreeViewTarget.NodeDoubleClicked += this.OnNodeDoubleClicked;
            });
         }
         remove
         {
            this.RemoveEventHandler(TreeView.NodeDoubleClickedEvent, value, delegate
            {
               this.TreeViewTarget.NodeDoubleClicked -= this.OnNodeDoubleClicked;
            });
         }
      }

      /// <summary>
      /// Occurs when a <see cref="TreeView"/> node is selected.
      /// </summary>
      [ExpeditorPropertyDefinition("NodeSelect",
         ValueSource.EventArgs,
         "Node.FullPath",
         ValueSetTechnique.Method,
         "SelectNode")]
      public event TreeViewEventHandler NodeSelected
      {
         add
         {
            this.AddEventHandler(TreeView.NodeSelectedEvent, value, delegate
            {
               this.TreeViewTarget.NodeSelected += this.OnNodeSelected;
            });
         }
         remove
         {
            this.RemoveEventHandler(TreeView.NodeSelectedEvent, value, delegate
            {
               this.TreeViewTarget.NodeSelected -= this.OnNodeSelected;
            });
         }
      }

      #endregion Events & Delegates

      #region Implementation Imports & Types

      /// <summary>Counts the nodes recursively.</summary>
      /// <returns>The nodes recursively.</returns>
      /// <param name="nodeList">The node list.</param>
      private static int CountNodesRecursively(IList nodeList)
      {
         int returnValue = 1;
         foreach (ITreeViewTargetNode node in nodeList)
         {
            returnValue += CountNodesRecursively(node.Nodes);
         }
         return returnValue;
      }

      #endregion Implementation Imports & Types

      #region Constants

      /// <summary>
      /// Default timeout for expanding a single node.
      /// </summary>
      private const int defaultTimeoutExpandNode = 5000;

      /// <summary>
      /// Default timeout for expanding all nodes in the tree.
      /// </summary>
      private const int defaultTimeoutExpandAll = 60000;

      #endregion

      #region Implementation

      /// <summary>
      /// Represents the path seperator used by this tree view.
      /// </summary>
      private char mPathSeparator = '/'; 

      #endregion Implementation
   }
}

namespace RaltaRix.Adapters.Controls
{
    public class TreeNode
    {

        private TreeView mView;
        private ITreeViewTargetNode mNode;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeNode"/> class.
        /// </summary>
        /// <param name="view">The TreeView that this node is displayed in.</param>
        /// <param name="node">The target node.</param>
        /// <remarks>
        /// Do not construct these explicitly.  
        /// </remarks>
        public TreeNode(TreeView view, ITreeViewTargetNode node)
        {
            mView = view;
            mNode = node;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the path to the node.
        /// </summary>        
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual string FullPath
        {
            get
            {
                mView.VerifyTreeViewTarget();
                return string.Join(mView.PathSeparator.ToString(), mNode.FullPath);
            }
        }


        /// <summary>
        /// Gets a value indicating whether this node is expanded.
        /// </summary>
        /// <value>If the <see cref="TreeNode"/> is expanded, this property returns true. If not, this property returns false.</value>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual bool IsExpanded
        {
            get
            {
                mView.VerifyTreeViewTarget();
                return mNode.IsExpanded;
            }
        }





        /// <summary>
        /// Gets a value indicating whether the <see cref="TreeNode"/> is in the selected state.
        /// </summary>
        /// <value></value>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual bool IsSelected
        {
            get
            {
                mView.VerifyTreeViewTarget();
                return mNode.IsSelected;
            }
        }

		/// <summary>
		/// Gets the TreeNode's child or descendant nodes.
		/// </summary>
		/// <value></value>
		[MemberVisibility(MemberVisibilityLevel.PublicOptional)]
        public virtual TreeNode[] Nodes
        {
            get
            {
				mView.VerifyTreeViewTarget();
                return mView.CreateNodeArray(mNode.Nodes);
            }
        }

		/// <summary>
		/// Gets the parent tree node of the current node.
		/// </summary>
		/// <value>
		/// A <see cref="TreeNode"/> representing the parent of the current node.
		/// </value>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual TreeNode Parent
        {
            get
            {
                mView.VerifyTreeViewTarget();
                ITreeViewTargetNode parent = mNode.Parent;
                return parent == null ? null : new TreeNode(mView, parent);
            }
        }

        /// <summary>
        /// Gets current TreeNode's label.
        /// </summary>
        /// <value></value>
        /// <returns>The text displayed in the tree node. If this node is unnamed, this property returns an empty string.</returns>
        [MemberVisibility(MemberVisibilityLevel.PublicOptional)]
        public virtual string Text
        {
            get
            {
                mView.VerifyTreeViewTarget();
                return mNode.Text;
            }
        }

        /// <summary>
        /// Gets the number of child nodes assigned to this node.
        /// </summary>
        /// <value>The number of nodes assigned to the <see cref="TreeNode.Nodes"/> collection.</value>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual int Count
        {
            get { return Nodes.Length; }
        }

        /// <summary>
        /// Gets a value indicating whether the node has child tree nodes.
        /// </summary>
        /// <value>This property returns true if this node has child tree nodes; otherwise false.</value>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual bool HasChildren
        {
            get { return (Count > 0); }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Collapses current TreeNode.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void Collapse()
        {
            mView.VerifyTreeViewTarget();
            mNode.Collapse();
        }

        /// <summary>
        /// Collapses the TreeNode and all its child nodes.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void CollapseAll()
        {
            mView.VerifyTreeViewTarget();
            mNode.CollapseAll();
        }
        /// <summary>
        /// Ensures that the current node is visible.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void EnsureVisible()
        {
            mView.VerifyTreeViewTarget();
            mNode.EnsureVisible();
        }
        /// <summary>
        /// Expands the current node.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void Expand()
        {
            mView.VerifyTreeViewTarget();
            mNode.Expand();
        }

        /// <summary>
        /// Expands the current node and waits for the timeout if expansion was triggered.
        /// </summary>
        /// <param name="timeout">The amount of time to wait in milliseconds if expansion was triggered.</param>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void Expand(int timeout)
        {
            mView.VerifyTreeViewTarget();
            mNode.Expand(timeout);
        }

        /// <summary>
        /// Expands the current node and all its child nodes.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void ExpandAll()
        {
            mView.VerifyTreeViewTarget();
            mNode.ExpandAll();
        }

   		/// <summary>
		/// Directs the control to expand the current node (and all descendants) and wait no longer than the specified amount of time for the expansion operation to complete.
		/// </summary>
		/// <param name="timeout">Number of milliseconds to wait for the current node expansion to complete.</param>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void ExpandAll(int timeout)
        {
            mView.VerifyTreeViewTarget();
            mNode.ExpandAllSync(timeout);
        }


        /// <summary>
        /// Raises the Click event on the associated <see cref="TreeNode"/>.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void PerformClick()
        {
            mView.VerifyTreeViewTarget();
            mNode.PerformClick();
        }

        /// <summary>
        /// Raises the DoubleClick event on the associated <see cref="TreeNode"/>.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void PerformDoubleClick()
        {
            mView.VerifyTreeViewTarget();
            mNode.PerformDoubleClick();
        }

        /// <summary>
        /// Issues a left-click mouse command on the visual representation of the associated <see cref="TreeNode"/>
        /// </summary>
        /// <param name="x">The x coordinate of the <see cref="TreeView"/> to be clicked</param>
        /// <param name="y">The y coordinate of the <see cref="TreeView"/> to be clicked</param>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void PerformClick(int x, int y)
        {
            mView.VerifyTreeViewTarget();
            mNode.PerformClick(x, y);
        }

        /// <summary>
        /// Issues a left-click double-click mouse command on the visual representation of the associated <see cref="TreeNode"/>
        /// </summary>
        /// <param name="x">The x coordinate of the <see cref="TreeView"/> to be clicked</param>
        /// <param name="y">The y coordinate of the <see cref="TreeView"/> to be clicked</param>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public virtual void PerformDoubleClick(int x, int y)
        {
            mView.VerifyTreeViewTarget();
            mNode.PerformDoubleClick(x, y);
        }

        /// <summary>
        /// Selects this node.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.PublicOptional)]
        public virtual void Select()
        {
            mView.VerifyTreeViewTarget();
            mNode.Select();
        }

        /// <summary>
        /// Shows the Context Menu of this node.
        /// </summary>
        public virtual void ShowContextMenu()
        {
            mView.VerifyTreeViewTarget();
            mNode.ShowContextMenu();
        }

        /// <summary>
        /// Performs a right-click on the associated <see cref="TreeNode"/>.
        /// </summary>
        public virtual void PerformRightClick()
        {
            mView.VerifyTreeViewTarget();
            mNode.PerformRightClick();
        }




		/// <summary>
		/// Toggles the expansion state of the node. (i.e., Expanded or Collapsed).
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public virtual void Toggle()
		{
			if (IsExpanded)
			{
				Collapse();
			}
			else
			{
				Expand();
			}
		}

		/// <summary>
		/// Converts the current value of this instance to its equivalent <see cref="String"/> representation.  
		/// <para>(Overrides <see cref="Object.ToString()"/>.)</para>
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
            mView.VerifyTreeViewTarget();
            return mNode.Text;
		}
		#endregion

        #region Check Methods


        public virtual bool CheckNode()
        {
            mNode.CheckNode();
            return true;
        }

        public virtual int GetNodeCheckedState()
        {
            // This will only work if the node is a checked node. 
            ITreeViewCheckedTargetNode node = mNode as ITreeViewCheckedTargetNode;
            return node == null ? -1 : node.GetNodeCheckedState();
        }

        #endregion

        #region Column-based

        /// <summary>
        /// Returns the node's secondary value identified by column index.
        /// </summary>
        /// <param name="column">The secondary column that a value is requested for.</param>
        /// <returns>The value for the node in the secondary column identified.</returns>
        public string GetValue(int column)
        {
            mView.VerifyTreeViewTarget();
            return mNode.GetValue(column);
        }

        /// <summary>
        /// Returns the column node value identified by column name.
        /// </summary>
        /// <param name="columnName">The name of the secondary column to get the value for.</param>
        /// <returns>The value for the node in the secondary column identified.</returns>
        public string GetValue(string columnName)
        {
            mView.VerifyTreeViewTarget();
            return mNode.GetValue(columnName);
        }

        #endregion

    }

    /// <summary>
    /// Provides data for events related to a <see cref="TreeView"/> instance.
    /// </summary>
    /// <seealso cref="TreeNode"/>
    /// <seealso cref="TreeView"/>
    public class TreeViewEventArgs : EventArgs
    {
        private TreeNode mNode;

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewEventArgs"/> class.
        /// </summary>
        /// <param name="node">The tree view node affected by the event.</param>
        public TreeViewEventArgs(TreeNode node)
        {
            mNode = node;
        }

        /// <summary>
        /// Gets the tree view node affected by the event.
        /// </summary>
        public TreeNode Node
        {
            get { return mNode; }
        }
    }
}
