/*
 * Carries a sort request for a Siebel list. The column index and the ascending flag are fixed at
 * construction and exposed read-only, so handlers of SiebelListColumnSortEventHandler cannot
 * change them.
 */
using System;
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Controls
{
    public delegate void SiebelListColumnSortEventHandler(object sender, SiebelListColumnSortEventArgs args);
    public class SiebelListColumnSortEventArgs : EventArgs
    {
        public SiebelListColumnSortEventArgs(int col, bool ascending)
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
