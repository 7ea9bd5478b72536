/*
 * Matches a table cell by its height and the unit that height is measured in, and both must agree.
 * Initialize copies the two values from a sample cell, IsMatch compares them with each candidate's
 * Height and HeightUnit and traces all four values on failure, and ToJavascript emits them as a
 * size_property descriptor.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web.MatchRules
{
    /// <summary>
    /// Table cell height, match if same.
    /// </summary>
    [Description("Table Cell Height Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlTableCellElement))]
    public class TableCellHeightMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Numeric part of the expected height, without its unit.
        /// </summary>
        private int mHeight;
        /// <summary>
        /// Unit paired with mHeight; a number is matched only together with the unit it is
        /// expressed in.
        /// </summary>
        private SizeUnit mUnit;
        /// <summary>
        /// table cell height, match if same
        /// </summary>
        public int Height
        {
            get { return mHeight; }
            set { mHeight = value; }
        }

        /// <summary>
        /// table cell unit., match if same
        /// </summary>
        public SizeUnit Unit
        {
            get { return mUnit; }
            set { mUnit = value; }
        }
        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;
            HtmlTableCellElement cell = target as HtmlTableCellElement;
            if (cell != null)
            {
                // Both parts must agree, so a height of 50 in one unit does not match 50 in a
                // different unit.
                isMatch = (this.Height == cell.Height) && (this.Unit == cell.HeightUnit);
                if (!isMatch)
                {
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                        string.Format("{0} failed - Height: {1}, HeightUnit: {2}, Target Height: {3}, Target HeightUnit: {4}", GetType().Name, Height, Unit, cell.Height, cell.HeightUnit));
                }
            }

            return isMatch;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            HtmlTableCellElement cell = (HtmlTableCellElement)target;
            this.Height = cell.Height;
            this.Unit = cell.HeightUnit;
        }

        public string ToJavascript()
        {
            // The number is unquoted and the unit is written as the quoted name of the SizeUnit
            // member, giving a value and unit pair such as "value": 50, "unit": "<member name>".
            return string.Format(@"{{""type"":""size_property"",""property"":""height"", ""value"": {0}, ""unit"": ""{1}"" }}", 
                this.Height, this.Unit);
        }
    }
}
