/*
 * Matches a table by its cell spacing amount and the unit that amount is expressed in. Initialize
 * takes both values from a sample table's CellSpacing and CellSpacingUnit, IsMatch requires a
 * candidate table to agree on both and traces all four values otherwise, and ToJavascript emits
 * them as a size_property descriptor named cellSpacing.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web.MatchRules
{
    [Description("Table Cell Spacing Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlTableElement))]
    ///<summary>
    /// table cell spacing, match if same.
    ///</summary>
    public class TableCellSpacingMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Numeric spacing expected on the table; 0 until initialized or set.
        /// </summary>
        private int mCellSpacing;
        /// <summary>
        /// Unit that goes with mCellSpacing; the number alone is never enough for a match.
        /// </summary>
        private SizeUnit mUnit;

        ///<summary>
        /// table cell spacing, match if same.
        ///</summary>
        public int CellSpacing
        {
            get { return mCellSpacing; }
            set { mCellSpacing = value; }
        }

        ///<summary>
        /// table cell unit, match if same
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
                // Both number and unit must agree, so a spacing of 2 in one unit rejects a table
                // with 2 in another unit. A target that is not a table returns false and writes no
                // trace.
                isMatch = (this.CellSpacing == table.CellSpacing) && (this.Unit == table.CellSpacingUnit);
                if (!isMatch)
                {
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                        string.Format("{0} failed - CellSpacing: {1}, CellSpacingUnit: {2}, Target CellSpacing: {3}, Target CellSpacingUnit: {4}", GetType().Name, CellSpacing, Unit, table.CellSpacing, table.CellSpacingUnit));
                }
            }

            return isMatch;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            HtmlTableElement table = (HtmlTableElement)target;
            this.CellSpacing = table.CellSpacing;
            this.Unit = table.CellSpacingUnit;
        }

        public string ToJavascript()
        {
            // The number is written bare and the unit as the quoted SizeUnit member name, as in
            // "value": 2, "unit": "<member name>".
            return string.Format(@"{{""type"":""size_property"",""property"":""cellSpacing"", ""value"": {0}, ""unit"": ""{1}"" }}",
                this.CellSpacing, this.Unit);
        }
    }
}
