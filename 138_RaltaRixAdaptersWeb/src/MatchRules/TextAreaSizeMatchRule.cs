/*
 * Matches a textarea by its rows and columns attributes, which must both equal the values stored
 * in the rule. Initialize copies the two numbers from a sample textarea, and IsMatch compares
 * candidates against them and traces a mismatch. ToJavascript sends the same pair to the browser
 * as a textarea_rows_cols literal.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;
using static RaltaRix.Diagnostics.Diagnostic;

namespace RaltaRix.Adapters.Web.MatchRules
{
    /// <summary>
    /// Defines a class used for matching <see cref="RaltaRix.Adapters.Web.Controls.TextArea">text areas</see> based on the values of the 
    /// rows and columns attributes.
    /// </summary>
    [MatchRuleAttribute(typeof(HtmlTextAreaElement))]
    [ToolboxItem(false)]
    [Description("Textarea Size Match Rule")]
    [System.ComponentModel.DesignerCategory("Code")]
    public class TextAreaSizeMatchRule : MatchRule, IJavascriptMatchRule
    {
        #region Fields

        /// <summary>
        /// Expected column count, compared with the element's Columns value.
        /// </summary>
        int mColumns;
        /// <summary>
        /// Expected row count, compared with the element's Rows value.
        /// </summary>
        int mRows;
        
        #endregion 

        #region Public Properties        

        /// <summary>
        /// Gets of sets the number of columns for matching the text area.
        /// </summary>
        [Description("Gets of sets the number of columns for matching the text area.")]
        public int Columns
        {
            get { return mColumns; }
            set { mColumns = value; }
        }

        /// <summary>
        /// Gets of sets the number of rows for matching the text area.
        /// </summary>
        [Description("Gets of sets the number of rows for matching the text area.")]
        public int Rows
        {
            get { return mRows; }
            set { mRows = value; }
        }
        
        #endregion

        #region Overrides

        /// <summary>
        /// Returns a value indicating if the specified target matches this match rule of the same kind.
        /// </summary>
        /// <returns>True if the object is a match, otherwise false.</returns>
        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;

            // A target that is not an HtmlTextAreaElement, including null, ends as a non-match
            // with no trace.
            HtmlTextAreaElement element = target as HtmlTextAreaElement;

            if (element != null)
            {
                // Both numbers must agree: a rule of 40 columns and 5 rows rejects a textarea of
                // 40 columns and 6 rows.
                isMatch = element.Columns == this.Columns && element.Rows == this.Rows;

                if (!isMatch)
                {
                    // The message lists rows before columns for both the rule and the target.
                    // Reading Control.Adapter requires an owning control.
                    TraceInfo(TraceCategory.MATCHING, this.Control.Adapter, this.Control, string.Format("{0} failed - Rows: {1}, Columns: {2}, Target Rows: {3}, Target Columns: {4}", this.GetType().Name, this.Rows, this.Columns, element.Rows, element.Columns));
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
            // The direct cast requires a textarea. Any other target type throws
            // InvalidCastException.
            var element = (HtmlTextAreaElement)target;
            this.Columns = element.Columns;
            this.Rows = element.Rows;
        }

        #endregion

        #region IJavascriptMatchRule implementation
        /// <summary>
        /// Returns a Javascript object literal containing a Json representation of this match rule.
        /// </summary>
        /// <returns>A string containing a Json object literal representation of this match rule.</returns>
        public string ToJavascript()
        {
            // Both numbers are written unquoted under the keys rows and cols.
            return string.Format("{{\"type\":\"textarea_rows_cols\",\"rows\":{0},\"cols\":{1}}}", this.Rows, this.Columns);
        }
        #endregion
    }
}
