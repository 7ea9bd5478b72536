/*
 * Matches a table element only when both its width value and its width unit equal the pair stored
 * in the rule. Initialize copies that pair from a sample table, and IsMatch compares each
 * candidate table against it and traces a mismatch. ToJavascript sends the pair to the browser as
 * a size_property literal for the width property. Both values must be set, by Initialize or by the
 * public setters, before IsMatch or ToJavascript runs.
 */
using RaltaRix.Diagnostics;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase;
using static RaltaRix.Diagnostics.Diagnostic;

namespace RaltaRix.Adapters.Web.MatchRules
{
    /// <summary>
    /// Defines a class used to select table objects by width.
    /// </summary>
    [MatchRuleAttribute(typeof(HtmlTableElement))]
    [ToolboxItem(false)]
    [Description("Table Width Match Rule")]
    [System.ComponentModel.DesignerCategory("Code")]
    public class TableWidthMatchRule : MatchRule, IJavascriptMatchRule
    {
        #region Fields

        /// <summary>Field for width.</summary>
        private int mWidth;
        /// <summary>Fields for size unit.</summary>
        private SizeUnit mUnit;

        #endregion

        #region Public Properties

        /// <summary>Gets or sets the width of the table.</summary>
        [Description("The value for matching the width of the table.")]
        public int Width
        {
            get { return mWidth; }
            set
            {
                mWidth = value;
            }
        }

        /// <summary>Gets or sets the table width unit of the table.</summary>
        [Description("The units for the width used in matching the table.")]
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
            bool isMatch = false;

            // A target that is not an HtmlTableElement, including null, becomes null here and ends
            // as a non-match with no trace.
            HtmlTableElement element = target as HtmlTableElement;

            if (element != null)
            {
                // Value and unit must both agree, so a stored width of 50 in one unit rejects a
                // table that is 50 in a different unit.
                isMatch = (this.Width == element.Width && this.Unit == element.WidthUnit);

                if (!isMatch)
                {
                    // Only failures are traced, listing the rule's pair and the target's pair.
                    // Reading Control.Adapter requires the rule to belong to a control at this
                    // point.
                    TraceInfo(TraceCategory.MATCHING, this.Control.Adapter, this.Control, string.Format("{0} failed - Width: {1}, WidthUnit: {2}, Target Width: {3}, Target WidthUnit: {4}", this.GetType().Name, this.Width, this.Unit, element.Width, element.WidthUnit));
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
            this.Width = table.Width;
            this.Unit = table.WidthUnit;
        }

        #endregion

        #region IJavascriptMatchRule implementation
        /// <summary>
        /// Returns a Javascript object literal containing a Json representation of this match rule.
        /// </summary>
        /// <returns>A string containing a Json object literal representation of this match rule.</returns>
        public string ToJavascript()
        {
            // Uses the same literal shape as the height rule with the property set to width. The
            // number is bare and the unit is its enum member name in quotes.
            return string.Format("{{\"type\":\"size_property\",\"property\":\"width\", \"value\": {0}, \"unit\": \"{1}\" }}", this.Width, this.Unit);
        }
        #endregion
    }
}
