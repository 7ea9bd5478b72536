/*
 * Stores a row and column pair with value equality, so two cells with the same numbers are equal
 * and hash alike, for example as dictionary keys.
 */
#region Using Directives



#endregion

namespace RaltaRix.DotNetControls
{
    /// <summary>
    /// Summary description for DataGridCell.
    /// </summary>
    public class DataGridCell
    {
        public DataGridCell(int row, int column)
        {
            this.RowNumber = row;
            this.ColumnNumber = column;
        }

        public int ColumnNumber { get; set; }

        public int RowNumber { get; set; }


        public override bool Equals(object o)
        {
            DataGridCell cell = o as DataGridCell;
            if (cell == null)
                return false;

            return (cell.ColumnNumber == this.ColumnNumber && cell.RowNumber == this.RowNumber);
        }

        public override int GetHashCode()
        {
            // XOR of the two numbers; cells (1,2) and (2,1) both hash to 3, and Equals tells them
            // apart.
            return this.RowNumber ^ this.ColumnNumber;
        }

        public override string ToString()
        {
            return $"DataGridCell RowNumber = {this.RowNumber}, ColumnNumber = {this.ColumnNumber}";
        }
    }
}
