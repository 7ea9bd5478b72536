/*
 * Matches a table cell by its column position, taken from the cell's Index. Initialize stores the
 * sample cell's Index, IsMatch compares each candidate cell's Index with it and traces the two
 * values on failure, and ToJavascript names the property cellIndex so that the script side reads
 * the same position.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
    ///<summary>
    /// table cell column index. The first column is 0.
    ///</summary>
    [Description("Table Cell Column Index Match Rule"),
    DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlTableCellElement))]
    public class TableCellColumnIndexMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Zero-based column index captured from the sample cell; the default of 0 matches
        /// first-column cells.
        /// </summary>
        private int mColumnIndex;

        ///<summary>
        /// Column of the cells within the containing Table. The first column is column 0.
        ///</summary>
        [Description("Column of the cells within the containing Table. The first column is column 0.")]
        public int ColumnIndex
        {
            get { return mColumnIndex; }
            set { mColumnIndex = value; }
        }

        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;
            HtmlTableCellElement tableCell = target as HtmlTableCellElement;
            if (tableCell != null)
            {
                // Only the position within the row is compared, so cells in the same column of
                // different rows all match; TableCellRowColumnMatchRule also checks the row.
                isMatch = (tableCell.Index == this.ColumnIndex);
                if (!isMatch)
                {
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                        string.Format("{0} failed - Column Index: {1}, Target Column Index: {2}", GetType().Name, ColumnIndex, tableCell.Index));
                }
            }

            return isMatch;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            HtmlTableCellElement cell = (HtmlTableCellElement)target;
            this.ColumnIndex = cell.Index;
        }

        public string ToJavascript()
        {
            // For a cell in column 2 this produces
            // {"type":"property","property":"cellIndex","value":2}.
            return string.Format(@"{{""type"":""property"",""property"":""cellIndex"",""value"":{0}}}", ColumnIndex);
        }
    }
}
