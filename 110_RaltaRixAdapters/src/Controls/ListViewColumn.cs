/*
 * Pairs a ListView with one of its target columns and captures that column's text once, at
 * construction.
 */
using System.Windows.Forms;

using RaltaRix;
using RaltaRix.TypeManagement;

using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Controls
{
    public class ListViewColumn
    {
        private string mText;
        private ListView mListView;
        private IListViewTargetColumn mColumn;

        public ListViewColumn(ListView listView, IListViewTargetColumn column)
        {
            mListView = listView;
            mColumn = column;
            // Text is read once here, so the Text property keeps this value even if the target
            // column's text changes later.
            mText = mColumn.Text;
        }

        public string Text { get { return mText; } }
    }
}
