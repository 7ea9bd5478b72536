/*
 * Matches a table element only when both its height value and its height unit equal the pair
 * stored in the rule. Initialize copies that pair from a sample table, and IsMatch then compares
 * each candidate table against it and traces a mismatch. ToJavascript sends the same pair to the
 * browser as a size_property literal. Both values must therefore be set, by Initialize or by the
 * public setters, before IsMatch or ToJavascript runs.
 */
using RaltaRix.Diagnostics;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase;
using static RaltaRix.Diagnostics.Diagnostic;

namespace RaltaRix.Adapters.Web.MatchRules
{
    /// <summary>
    /// Defines a class used to select table objects based on the table height.
    /// </summary>
    [MatchRuleAttribute(typeof(HtmlTableElement))]
    [ToolboxItem(false)]
    [Description("Table Height Match Rule")]
    [System.ComponentModel.DesignerCategory("Code")]
    public class TableHeightMatchRule : MatchRule, IJavascriptMatchRule
    {
        #region Fields

        /// <summary>Field for height.</summary>
        private int mHeight;
        /// <summary>Fields for size unit.</summary>
        private SizeUnit mUnit;

        #endregion

        #region Public Properties

        /// <summary>Gets or sets the height of the table.</summary>
        [Description("The value for matching the height of the table.")]
        public int Height
        {
            get { return mHeight; }
            set
            {
                mHeight = value;
            }
        }

        /// <summary>Gets or sets the table height unit of the table.</summary>
        [Description("The units for the height used in matching the table.")]
        public SizeUnit Unit
        {
            get { return mUnit; }
            set { mUnit = value; }
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Returns a value indicating if the specified target matches this match rule of the same kind.
        /// </summary>
        /// <returns>True if the object is a match, otherwise false.</returns>
        public override bool IsMatch(ITarget target)
        {
            // A target that is not an HtmlTableElement, including null, falls through as a
            // non-match and writes no trace.
            bool isMatch = false;

            HtmlTableElement element = target as HtmlTableElement;

            if (element != null)
            {
                // Value and unit must both agree, so a rule of 100 in one unit does not match a
                // table of 100 in a different unit.
                isMatch = (this.Height == element.Height && this.Unit == element.HeightUnit);

                if (!isMatch)
                {
                    // Only failures are traced, with both sides of the comparison. The call reads
                    // Control.Adapter, so the rule must belong to a control when a candidate
                    // fails.
                    TraceInfo(TraceCategory.MATCHING, this.Control.Adapter, this.Control, string.Format("{0} failed - Height: {1}, HeightUnit: {2}, Target Height: {3}, Target HeightUnit: {4}", this.GetType().Name, this.Height, this.Unit, element.Height, element.HeightUnit));
                }
            }

            return isMatch;
        }

        /// <summary>
        /// Initializes the match rule.
        /// </summary>
        /// <param name="control">The adapter proxy containing the target.</param>
        /// <param name="target">The target for initialization.</param>
        public override void Initialize(IControl control, ITarget target)
        {
            // The direct cast requires an HtmlTableElement. Any other target type throws
            // InvalidCastException.
            var table = (HtmlTableElement)target;
            this.Height = table.Height;
            this.Unit = table.HeightUnit;
        }

        #endregion

        #region IJavascriptMatchRule Members

        /// <summary>
        /// Returns a Javascript object literal containing a Json representation of this match rule.
        /// </summary>
        /// <returns>A string containing a Json object literal representation of this match rule.</returns>
        public string ToJavascript()
        {
            // Doubled braces are literal braces in string.Format. The height is written as a bare
            // number and the unit as the name of its enum member inside quotes.
            return string.Format("{{\"type\":\"size_property\",\"property\":\"height\", \"value\": {0}, \"unit\": \"{1}\" }}", this.Height, this.Unit);
        }
        #endregion
    }
}
