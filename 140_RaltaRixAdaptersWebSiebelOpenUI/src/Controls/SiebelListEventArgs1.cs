/*
 * Builds cell event data on top of row event data. The constructor passes the row to the base
 * SiebelListRowEventArgs and stores only the column itself, so a cell handler sees both indices.
 */
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Controls
{
    public delegate void SiebelListRowEventHandler(object sender, SiebelListRowEventArgs args);

    public delegate void SiebelListCellEventHandler(object sender, SiebelListCellEventArgs args);
    public class SiebelListCellEventArgs : SiebelListRowEventArgs
    {
        public SiebelListCellEventArgs(int row, int column) : base(row)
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
