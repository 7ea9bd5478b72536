using System;

namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// The list view item an item event is about.
    /// </summary>
    public class ListViewTargetEventArgs : EventArgs
    {
        public ListViewTargetEventArgs(IListViewTargetItem item)
        {
            Item = item;
        }

        public IListViewTargetItem Item { get; }
    }
}
