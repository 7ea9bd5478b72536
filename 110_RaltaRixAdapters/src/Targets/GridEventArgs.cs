using System;

namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// The cell of a grid event: its row and column.
    /// </summary>
    public class GridEventArgs : EventArgs
    {
        public GridEventArgs(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; }

        public int Column { get; }
    }
}
