/*
 * Matches a textarea by its name attribute, ignoring case and surrounding spaces on the element's
 * name. Initialize stores the trimmed name of a sample textarea, and IsMatch compares each
 * candidate's name against it. ToJavascript escapes the stored name into a property literal for
 * the browser.
 */
using RaltaRix.Diagnostics;
using System;
using System.ComponentModel;
using static RaltaRix.Diagnostics.Diagnostic;

namespace RaltaRix.Adapters.Web.MatchRules
{
    /// <summary>
    /// Defines a class used for matching <see cref="RaltaRix.Adapters.Web.Controls.TextArea">text areas</see> by name.
    /// </summary>
    [MatchRuleAttribute(typeof(HtmlTextAreaElement))]
    [ToolboxItem(false)]
    [Description("Textarea Name Match Rule")]
    [System.ComponentModel.DesignerCategory("Code")]
    public class TextAreaNameMatchRule : MatchRule, IJavascriptMatchRule
    {
        #region Fields

        /// <summary>
        /// Holds the stored name. Initialize trims it, but a value assigned through HtmlName is
        /// kept exactly as given.
        /// </summary>
        string mName;
        #endregion

        #region Public Properties
         
        /// <summary>
        /// Gets or sets the name used for matching the textarea.
        /// </summary>
        [Description("Gets or sets the name used for matching the textarea.")]
        public string HtmlName
        {
            get { return mName; }
            set { mName = value; }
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

            HtmlTextAreaElement element = target as HtmlTextAreaElement;

            if (element != null)
            {
                // A textarea without a name never matches, and no trace is written for it.
                if (element.Name != null)
                {
                    // Only the element's name is trimmed, and the comparison ignores case, so a
                    // stored name of "Comments" matches an element named " comments ". A null
                    // HtmlName sorts below any string, so it matches no named element.
                    isMatch = string.Compare(this.HtmlName, element.Name.Trim(), true) == 0;

                    if (!isMatch)
                    {
                        TraceInfo(TraceCategory.MATCHING, this.Control.Adapter, this.Control, string.Format("{0} failed - Html Name: {1}, Target Html Name: {2}", this.GetType().Name, this.HtmlName, element.Name));
                    }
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
            // The direct cast requires a textarea, and any other target type throws
            // InvalidCastException. A missing name is stored as null.
            var element = (HtmlTextAreaElement)target;
            this.HtmlName = (element.Name != null ? element.Name.Trim() : null);
        }

        #endregion

        #region IJavascriptMatchRule Members

        /// <summary>
        /// Returns a Javascript object literal containing a Json representation of this match rule.
        /// </summary>
        /// <returns>A string containing a Json object literal representation of this match rule.</returns>
        public string ToJavascript()
        {
            // The name passes through JavascriptHelper.Escape before it is placed inside the
            // quotes of the literal.
            return string.Format("{{\"type\":\"property\",\"property\":\"name\",\"value\":\"{0}\"}}", JavascriptHelper.Escape(this.mName));
        }
        #endregion
    }
}
