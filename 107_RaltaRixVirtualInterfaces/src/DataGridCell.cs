/*
 * A COM-visible pair of row and column numbers that identifies one data grid cell.
 */
using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("CB933F4A-340A-4CED-B038-C52AE4BF74F0")]
    public struct DataGridCell
    {
        public int ColumnNumber;
        public int RowNumber;

        /// <summary>
        /// The constructor takes the row first, even though ColumnNumber is declared first, so new
        /// DataGridCell(3, 5) sets RowNumber to 3 and ColumnNumber to 5.
        /// </summary>
        public DataGridCell(int row, int column)
        {
            RowNumber = row;
            ColumnNumber = column;
        }
    }
}
