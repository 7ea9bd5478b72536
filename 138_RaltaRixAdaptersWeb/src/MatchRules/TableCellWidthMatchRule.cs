/*
 * Matches a table cell by its width together with the unit that width is measured in. Initialize
 * copies Width and WidthUnit from a sample cell, IsMatch requires a candidate cell to agree on
 * both and traces stored and actual pairs otherwise, and ToJavascript emits the pair as a
 * size_property descriptor so the script side applies the same test.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web.MatchRules
{
    /// <summary>
    /// table cell width, match if same.
    /// </summary>
    [Description("Table Cell Width Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlTableCellElement))]
    public class TableCellWidthMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Numeric width expected on the cell, without its unit; 0 until initialized.
        /// </summary>
        private int mWidth;
        /// <summary>
        /// Unit paired with mWidth; a width is matched only in its own unit.
        /// </summary>
        private SizeUnit mUnit;

        /// <summary>
        /// Gets or sets the width of the cells for matching the table.
        /// </summary>
        [Description("Gets or sets the width of the cells for matching the table.")]
        public int Width
        {
            get { return mWidth; }
            set { mWidth = value; }
        }

        /// <summary>
        /// The units for the cells width used in matching the table.
        /// </summary>
        [Description("The units for the cells width used in matching the table.")]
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
                // Both parts must agree: a stored 100 with one unit rejects a cell whose width is
                // 100 in a different unit. Targets that are not cells return false without a
                // trace.
                isMatch = (this.Width == cell.Width) && (this.Unit == cell.WidthUnit);
                if (!isMatch)
                {
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                        string.Format("{0} failed - Width: {1}, WidthUnit: {2}, Target Width: {3}, Target WidthUnit: {4}", GetType().Name, Width, Unit, cell.Width, cell.WidthUnit));
                }
            }

            return isMatch;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            HtmlTableCellElement cell = (HtmlTableCellElement)target;
            // Width and unit are always captured together from the same cell, so the stored pair
            // stays consistent.
            this.Width = cell.Width;
            this.Unit = cell.WidthUnit;
        }

        public string ToJavascript()
        {
            // The width is unquoted and the unit is the quoted SizeUnit member name, giving
            // "value": 100, "unit": "<member name>".
            return string.Format(@"{{""type"":""size_property"",""property"":""width"", ""value"": {0}, ""unit"": ""{1}"" }}", 
                this.Width, this.Unit);
        }
    }
}
