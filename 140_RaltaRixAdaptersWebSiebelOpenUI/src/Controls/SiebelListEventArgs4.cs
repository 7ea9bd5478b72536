/*
 * Cancelable cell event data. The row goes to SiebelListRowCancelEventArgs, which also carries the
 * Cancel flag, and only the column is stored here, so one Cancel covers the whole cell.
 */
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Controls
{
    public delegate void SiebelListCellCancelEventHandler(object sender, SiebelListCellCancelEventArgs args);
    public class SiebelListCellCancelEventArgs : SiebelListRowCancelEventArgs
    {
        public SiebelListCellCancelEventArgs(int row, int column) : base(row)
        {
            mColumn = column;
        }

        public int Column
        {
            get { return mColumn; }
        }

        private int mColumn;
    }
}
