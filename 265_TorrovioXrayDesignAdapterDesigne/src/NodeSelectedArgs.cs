/*
 * Carries the graph node that a selection event refers to, fixed at construction.
 */
using System;
using Microsoft.Msagl.Drawing;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    public class NodeSelectedArgs : EventArgs
    {
        public Node SelectedNode { get; }
        public NodeSelectedArgs(Node selectedNode)
        {
            SelectedNode = selectedNode;
        }
    }
}
