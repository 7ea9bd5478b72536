/*
 * Cancelable column-sort data. The column and ascending flag are fixed when the object is created,
 * and the Cancel flag inherited from CancelEventArgs is the only part a handler can change to stop
 * the sort.
 */
using RaltaRix.Adapters;
using System.ComponentModel;

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Controls
{
    public delegate void SiebelListColumnSortCancelEventHandler(object sender, SiebelListColumnSortCancelEventArgs args);
    public class SiebelListColumnSortCancelEventArgs : CancelEventArgs
    {
        public SiebelListColumnSortCancelEventArgs(int col, bool ascending)
        {
            mColumn = col;
            mAscending = ascending;
        }

        public int Column
        {
            get { return mColumn; }
        }

        public bool Ascending
        {
            get { return mAscending; }
        }

        private int mColumn;
        private bool mAscending;
    }
}
