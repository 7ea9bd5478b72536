/*
 * Matches a select element by its name attribute, compared case-insensitively after trimming the
 * target's name. Initialize stores the sample's trimmed name, so a rule built from an element
 * matches that same element again. ToJavascript emits the stored name as an escaped JSON property
 * descriptor.
 */
using System;
using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
    ///<summary>
    /// rule to check name attribute.
    ///</summary>
    [Description("Select Name Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlSelectElement))]
    public class SelectNameMatchRule : MatchRule, IJavascriptMatchRule
    {
        private string mName;

        ///<summary>
        /// rule to check name attribute.
        ///</summary>
        public string HtmlName
        {
            get { return mName; }
            set { mName = value; }
        }
        public override bool IsMatch(ITarget target)
        {
            bool match = false;
            HtmlSelectElement select = target as HtmlSelectElement;
            if (select != null)
            {
                if (select.Name != null)
                {
                    // Only the target's name is trimmed and case is ignored: a stored city matches
                    // a target named " City ". A null HtmlName compares unequal to any non-null
                    // name, so it never matches.
                    match = (String.Compare(HtmlName, select.Name.Trim(), true) == 0);
                    if (!match)
                    {
                        Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                            string.Format("{0} failed - Html Name: {1}, Target Html Name: {2}", GetType().Name, HtmlName, select.Name));
                    }
                }
            }


            return match;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            HtmlSelectElement select = (HtmlSelectElement)target;
            // The stored name is trimmed here so that it lines up with the trimmed target name
            // that IsMatch compares against; a null name stays null.
            this.HtmlName = select.Name != null ? select.Name.Trim() : null;
        }

        public string ToJavascript()
        {
            // Output is quoted and escaped, for example
            // {"type":"property","property":"name","value":"city"}.
            return string.Format(@"{{""type"":""property"",""property"":""name"",""value"":""{0}""}}", JavascriptHelper.Escape(HtmlName));
        }
    }
}
