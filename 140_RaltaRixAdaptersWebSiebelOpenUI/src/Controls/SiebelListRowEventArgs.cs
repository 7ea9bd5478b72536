using System;

namespace RaltaRix.Adapters.Web.SiebelOpenUI.Controls
{
    /// <summary>
    /// Event arguments of a row event of a Siebel Open UI list: the row it concerns.
    /// </summary>
    public class SiebelListRowEventArgs : EventArgs
    {
        public SiebelListRowEventArgs(int row)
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
