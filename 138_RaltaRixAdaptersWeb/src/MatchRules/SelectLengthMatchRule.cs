/*
 * Matches a drop-down by how many options it holds. Initialize stores the option count of the
 * sample select, IsMatch compares each candidate's count to it and traces a mismatch, and
 * ToJavascript emits the count as a select_length descriptor.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
    ///<summary>
    /// rule to check number of options for select box
    ///</summary>
    [Description("Select Option Count Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlSelectElement))]
    public class SelectLengthMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Expected option count; it is 0 until initialized, which matches only a select with no
        /// options.
        /// </summary>
        private int mLength;

        ///<summary>
        /// number of option items in drop down
        ///</summary>
        public int Length
        {
            get { return mLength; }
            set { mLength = value; }
        }
        public override bool IsMatch(ITarget target)
        {
            bool match = false;
            HtmlSelectElement select = target as HtmlSelectElement;
            if (select != null)
            {
                // An exact count is required: a stored 3 rejects a select that has 4 options.
                match = (select.Options.Count == this.Length);
                if (!match)
                {
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                        string.Format("{0} failed - Length: {1}, Target Length: {2}", GetType().Name, Length, select.Options.Count));
                }
            }


            return match;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            HtmlSelectElement select = (HtmlSelectElement)target;
            this.Length = select.Options.Count;
        }

        public string ToJavascript()
        {
            // The length is written as an unquoted JSON number, so 3 gives
            // {"type":"select_length","length":3}.
            return string.Format(@"{{""type"":""select_length"",""length"":{0}}}", this.Length);        
        }
    }
}
