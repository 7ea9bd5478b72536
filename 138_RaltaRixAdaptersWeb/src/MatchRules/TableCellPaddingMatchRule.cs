/*
 * Matches a whole table, not a single cell, by its cell padding amount together with that amount's
 * unit. Initialize takes both from the sample table's CellPadding and CellPaddingUnit, IsMatch
 * requires a candidate table to equal both and traces all four values otherwise, and ToJavascript
 * emits them as a size_property descriptor named cellPadding.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web.MatchRules
{
    [Description("Table Cell Padding Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlTableElement))]
    ///<summary>
    /// table cell padding, match if same.
    ///</summary>
    public class TableCellPaddingMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Numeric padding expected on the table; 0 until initialized.
        /// </summary>
        private int mCellPadding;
        /// <summary>
        /// Unit that goes with mCellPadding; a matching number in another unit still fails.
        /// </summary>
        private SizeUnit mUnit;

        ///<summary>
        /// table cell padding, match if same.
        ///</summary>
        public int CellPadding
        {
            get { return mCellPadding; }
            set { mCellPadding = value; }
        }

        ///<summary>
        /// table cell unit., match if same
        ///</summary>
        public SizeUnit Unit
        {
            get { return mUnit; }
            set { mUnit = value; }
        }
        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;
            HtmlTableElement table = target as HtmlTableElement;
            if (table != null)
            {
                // Both checks must pass, so a padding of 4 in one unit is rejected against 4 in
                // any other unit. Non-table targets return false with no trace.
                isMatch = (this.CellPadding == table.CellPadding) && (this.Unit == table.CellPaddingUnit);
                if (!isMatch)
                {
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                        string.Format("{0} failed - CellPadding: {1}, CellPaddingUnit: {2}, Target CellPadding: {3}, Target CellPaddingUnit: {4}", GetType().Name, CellPadding, Unit, table.CellPadding, table.CellPaddingUnit));
                }
            }

            return isMatch;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            // Casts directly to a table element, so a cell or other target throws instead of being
            // skipped.
            HtmlTableElement table = (HtmlTableElement)target;
            this.CellPadding = table.CellPadding;
            this.Unit = table.CellPaddingUnit;
        }

        public string ToJavascript()
        {
            // The padding is a bare number and the unit is the quoted SizeUnit member name, as in
            // "value": 4, "unit": "<member name>".
            return string.Format(@"{{""type"":""size_property"",""property"":""cellPadding"", ""value"": {0}, ""unit"": ""{1}"" }}", 
                this.CellPadding, this.Unit);

        }
    }
}
