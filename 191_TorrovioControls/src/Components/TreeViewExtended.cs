/*
 * A TreeView whose Nodes collection is re-declared only to attach the TreeNodeCollectionEditor,
 * with the CustomTreeViewDesigner applied; both come from Torrovio.Design.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrovio.Controls.Components;

[Designer("Torrovio.Design.Designers.CustomTreeViewDesigner, Torrovio.Design")]
[ToolboxBitmap(typeof(TreeView))]
public class TreeViewExtended :
	TreeView
{
	[Editor("Torrovio.Design.UI.Editors.TreeNodeCollectionEditor, Torrovio.Design", typeof(System.Drawing.Design.UITypeEditor))]
	public new TreeNodeCollection Nodes => base.Nodes;
}
