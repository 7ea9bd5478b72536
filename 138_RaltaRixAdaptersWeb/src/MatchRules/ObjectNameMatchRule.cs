/*
 * Records an HTML object element's name when the rule is initialized and later tests candidate
 * targets against that name, writing a trace line when they differ. Initialize captures the value
 * that IsMatch compares and that ToJavascript serializes into a JSON property descriptor for
 * script-side matching.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
    ///<summary>
    /// rule to check name attribute.
    ///</summary>
    [Description("Object Name Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlObjectElement))]
    public class ObjectNameMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Expected name; it stays null until Initialize or the setter assigns it.
        /// </summary>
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
            bool isMatch = false;
            HtmlObjectElement link = target as HtmlObjectElement;
            if (link != null)
            {
                // A target whose name is null never matches, even when HtmlName is also null, and
                // no trace is written for it.
                if (link.Name != null)
                {
                    // String equality here is ordinal and case-sensitive, so "Movie" and "movie"
                    // do not match.
                    isMatch = (link.Name == this.HtmlName);
                    if (!isMatch)
                    {
                        Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                            string.Format("{0} failed - Name: {1}, Target Name: {2}", GetType().Name, HtmlName, link.Name));
                    }
                }
            }

            return isMatch;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            // A direct cast, so a target of any other type throws InvalidCastException instead of
            // being passed over as IsMatch does.
            HtmlObjectElement link = (HtmlObjectElement)target;
            this.HtmlName = link.Name;
        }

        public string ToJavascript()
        {
            // Doubled braces are literal braces in the format string, so a name of abc yields
            // {"type":"property","property":"name","value":"abc"}.
            return string.Format(@"{{""type"":""property"",""property"":""name"",""value"":""{0}""}}", JavascriptHelper.Escape(HtmlName));
        }
    }
}
