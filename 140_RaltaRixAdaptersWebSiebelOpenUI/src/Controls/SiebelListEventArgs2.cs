/*
 * Row event data that a handler can veto: inheriting CancelEventArgs adds a settable Cancel flag
 * beside the read-only row index fixed at construction.
 */
using RaltaRix.Adapters;
using System.ComponentModel;

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Controls
{
    public delegate void SiebelListRowCancelEventHandler(object sender, SiebelListRowCancelEventArgs args);
    public class SiebelListRowCancelEventArgs : CancelEventArgs
    {
        public SiebelListRowCancelEventArgs(int row)
        {
            mRow = row;
        }

        public int Row
        {
            get { return mRow; }
        }

        private int mRow;
    }
}
