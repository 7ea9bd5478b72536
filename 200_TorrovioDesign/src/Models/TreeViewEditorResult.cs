/*
 * Immutable pair of a dialog result and the tree node collection from the editor; neither value is
 * checked for null.
 */
using System.Windows.Forms;

namespace Torrovio.Design.Models
{
    public class TreeViewEditorResult
    {
        public TreeViewEditorResult(DialogResult result, TreeNodeCollection nodes)
        {
            Result = result;
            Nodes = nodes;
        }

        public DialogResult Result { get; }

        public TreeNodeCollection Nodes { get; }
    }
}
