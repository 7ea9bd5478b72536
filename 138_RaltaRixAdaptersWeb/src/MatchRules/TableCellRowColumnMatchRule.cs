/*
 * Pins a table cell to one grid position by checking both its column (the cell's Index) and its
 * row (the Index of its TableRowElement). Initialize reads both positions from the sample cell,
 * IsMatch requires a candidate to agree on both and traces row and column pairs on failure, and
 * ToJavascript emits a tablecell_row_col descriptor carrying the two numbers.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
    ///<summary>
    /// table cell row and column. Columns and rows starts with 0
    ///</summary>
    [Description("Table Cell Row Column Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlTableCellElement))]
    public class TableCellRowColumnMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Zero-based column within the row, taken from the cell's Index.
        /// </summary>
        private int mColumn;
        /// <summary>
        /// Zero-based row, taken from the Index of the cell's containing row element.
        /// </summary>
        private int mRow;

        ///<summary>
        /// Column that the cell is within the containing Table. The first column is column 0.
        ///</summary>
        [Description("Column that the cell is within the containing Table. The first column is column 0.")]
        public int Column
        {
            get { return mColumn; }
            set { mColumn = value; }
        }

        ///<summary>
        /// Row that the cell is within the containing Table. The first row is row 0.
        ///</summary>
        [Description("Row that the cell is within the containing Table. The first row is row 0.")]
        public int Row
        {
            get { return mRow; }
            set { mRow = value; }
        }

        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;
            HtmlTableCellElement tableCell = target as HtmlTableCellElement;
            if (tableCell != null)
            {
                // Both coordinates must agree: a stored row 2, column 1 rejects a cell at row 2,
                // column 0.
                isMatch = (tableCell.Index == this.Column) && (tableCell.TableRowElement.Index == this.Row);
                if (!isMatch)
                {
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                        string.Format("{0} failed - Row: {1}, Column: {2}, Target Row: {3}, Target Column: {4}", GetType().Name, Row, Column, tableCell.TableRowElement.Index, tableCell.Index));

                }
            }

            return isMatch;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            HtmlTableCellElement cell = (HtmlTableCellElement)target;
            this.Column = cell.Index;
            // The row number comes from the containing row element, not from the cell itself.
            this.Row = cell.TableRowElement.Index;
        }

        public string ToJavascript()
        {
            // Row comes before column in the output, for example
            // {"type":"tablecell_row_col","row":2,"column":1}.
            return string.Format(@"{{""type"":""tablecell_row_col"",""row"":{0},""column"":{1}}}", Row, Column);
        }
    }
}
