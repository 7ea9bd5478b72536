/*
 * Matches a table cell by the position of its containing row, read as the Index of the cell's
 * TableRowElement. Initialize stores that row index from the sample cell, IsMatch compares each
 * candidate's row index and traces the stored and actual values on mismatch, and ToJavascript
 * emits a tablecell_row descriptor.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
    ///<summary>
    /// table cell row index. The first row is 0.
    ///</summary>
    [Description("Table Cell Row Index Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlTableCellElement))]
    public class TableCellRowIndexMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Zero-based row index captured from the sample cell; the default 0 matches cells in the
        /// first row.
        /// </summary>
        private int mRowIndex;
        ///<summary>
        /// Row that the cell is within the containing Table. The first row is row 0.
        ///</summary>
        [Description("Row that the cell is within the containing Table. The first row is row 0.")]
        public int RowIndex
        {
            get { return mRowIndex; }
            set { mRowIndex = value; }
        }

        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;
            HtmlTableCellElement tableCell = target as HtmlTableCellElement;
            if (tableCell != null)
            {
                // The column is ignored, so every cell in the stored row matches;
                // TableCellRowColumnMatchRule also checks the column.
                isMatch = (this.RowIndex == tableCell.TableRowElement.Index);
                if (!isMatch)
                {
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                        string.Format("{0} failed - RowIndex: {1}, Target RowIndex: {2}", GetType().Name, RowIndex, tableCell.TableRowElement.Index));
                }
            }

            return isMatch;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            HtmlTableCellElement cell = (HtmlTableCellElement)target;
            this.RowIndex = cell.TableRowElement.Index;
        }

        public string ToJavascript()
        {
            // Row 3 gives {"type":"tablecell_row","row":3}, with the number left unquoted.
            return string.Format(@"{{""type"":""tablecell_row"",""row"":{0}}}", RowIndex);
        }
    }
}
