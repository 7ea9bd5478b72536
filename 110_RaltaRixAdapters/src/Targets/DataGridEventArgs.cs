using System;

namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// The cell of a data grid event: its row, column, the column's name and the cell's text.
    /// </summary>
    public class DataGridEventArgs : EventArgs
    {
        public DataGridEventArgs(int row, int column, string columnName, string cellText)
        {
            Row = row;
            Column = column;
            ColumnName = columnName;
            CellText = cellText;
        }

        public int Row { get; }

        public int Column { get; }

        public string ColumnName { get; }

        public string CellText { get; }
    }
}
