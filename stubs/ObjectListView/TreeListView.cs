// Stands in for ObjectListView.dll (BrightIdeasSoftware): the tree list view, a virtual Windows Forms list view
// whose rows are the visible nodes of a tree of model objects. Only what the product uses.
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public class TreeListView : ListView
    {
        public TreeListView()
        {
            View = View.Details;
            VirtualMode = true;
        }

        /// <summary>The number of rows of the virtual list; derived views may change how it is set.</summary>
        protected new virtual int VirtualListSize
        {
            get => base.VirtualListSize;
            set => base.VirtualListSize = value;
        }
    }
}
