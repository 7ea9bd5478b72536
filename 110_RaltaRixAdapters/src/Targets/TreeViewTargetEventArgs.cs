using System;

namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// The tree node a node event is about.
    /// </summary>
    public class TreeViewTargetEventArgs : EventArgs
    {
        public TreeViewTargetEventArgs(ITreeViewTargetNode node)
        {
            Node = node;
        }

        public ITreeViewTargetNode Node { get; }
    }
}
