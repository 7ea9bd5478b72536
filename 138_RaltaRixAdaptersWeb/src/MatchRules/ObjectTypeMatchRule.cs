/*
 * Captures the type attribute of an HTML object element during Initialize and compares later
 * targets against it, tracing any mismatch. ToJavascript writes the same stored value out as a
 * JSON property descriptor, so server-side and script-side matching use one value.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;


namespace RaltaRix.Adapters.Web.MatchRules
{
    ///<summary>
    /// rule to check type attribute.
    ///</summary>
    [Description("Object Type Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlObjectElement))]
    public class ObjectTypeMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Expected type; it stays null until Initialize or the setter assigns it.
        /// </summary>
        private string mType;

        ///<summary>
        /// rule to check type attribute.
        ///</summary>
        public string Type
        {
            get { return mType; }
            set { mType = value; }
        }

        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;
            HtmlObjectElement link = target as HtmlObjectElement;
            if (link != null)
            {
                // A target with no type attribute is rejected silently, even when the stored Type
                // is null as well.
                if (link.Type != null)
                {
                    // Ordinal, case-sensitive comparison with no trimming.
                    isMatch = (link.Type == this.Type);
                    if (!isMatch)
                    {
                        Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                            string.Format("{0} failed - Type: {1}, Target Type: {2}", GetType().Name, Type, link.Type));
                    }
                }
            }

            return isMatch;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            // Casts directly, so a non-object target throws here rather than returning quietly.
            HtmlObjectElement link = (HtmlObjectElement)target;
            Type = link.Type;
        }

        public string ToJavascript()
        {
            // The value is escaped and quoted: a stored type of abc gives
            // {"type":"property","property":"type","value":"abc"}.
            return string.Format(@"{{""type"":""property"",""property"":""type"",""value"":""{0}""}}", JavascriptHelper.Escape(Type));
        }

    }
}
